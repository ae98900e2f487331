/*
 * Tracks a single pointer as the camera-rotation touch and exposes its most recent drag delta for
 * other code to read. A press is accepted only if it lands in the right 60% of the screen width
 * and the middle half of its height; any other press clears the tracked id. Drags from the tracked
 * pointer store their delta, releasing it clears the delta, and Update zeroes the delta in any
 * frame where the mouse position did not change.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalleNor.PixCraft.Controllers
{
    public class TouchInputController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// Sentinel value meaning that no pointer is being tracked for camera rotation.
        /// </summary>
        public const Int32 EmptyCameraRotateTouchId = -99;
        public static TouchInputController Current;

        private Int32 _cameraRotateTouchId = EmptyCameraRotateTouchId;
        private Vector2 _touchDelta;
        private Vector3 _lastFrameMousePosition;

        private void Awake()
        {
            Current = this;
        }

        public Int32 CameraRotateTouchId
        {
            get { return _cameraRotateTouchId; }
            set { _cameraRotateTouchId = value; }
        }

        public Vector2 TouchDelta
        {
            get { return _touchDelta; }
            set { _touchDelta = value; }
        }

        public Vector3 LastFrameMousePosition
        {
            get { return _lastFrameMousePosition; }
            set { _lastFrameMousePosition = value; }
        }

        public void OnPointerDown(PointerEventData data)
        {
            var percentOverX = data.position.x/Screen.width;
            var percentOverY = data.position.y/Screen.height;

            // Positions are converted to fractions of the screen. On a 1000x800 screen, a press at
            // (500,400) gives 0.5 and 0.5 and is accepted; a press at (300,400) gives x = 0.3 and
            // is rejected.
            if (percentOverX < 0.4f || percentOverY < 0.25f || percentOverY > 0.75f)
            {
                CameraRotateTouchId = EmptyCameraRotateTouchId;
                return;
            }

            // A later press inside the region replaces the pointer already being tracked.
            CameraRotateTouchId = data.pointerId;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.pointerId == CameraRotateTouchId)
            {
                CameraRotateTouchId = EmptyCameraRotateTouchId;
                // Zeroing the delta on release stops readers from continuing to rotate with a
                // stale value.
                TouchDelta = Vector2.zero;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (CameraRotateTouchId == EmptyCameraRotateTouchId || eventData.pointerId != CameraRotateTouchId)
            {
                return;
            }
            // Stores the latest frame's delta rather than adding it to the previous one.
            TouchDelta = eventData.delta;
        }

        // Update is called once per frame
        private void Update()
        {
            // The delta is cleared when the mouse position matches the previous frame's position.
            if (LastFrameMousePosition == Input.mousePosition)
            {
                TouchDelta = Vector2.zero;
            }

            LastFrameMousePosition = Input.mousePosition;
        }
    }
}
