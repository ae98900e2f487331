// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): components that hold their
// state (Text.text, Image.sprite, Button.interactable and onClick, Slider, InputField, ScrollRect, CanvasGroup), and the
// pointer and drag interfaces with their event data. Nothing is drawn. Written from the calls in src/.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    /// <summary>
    /// Holds UI component state and hands events to their listeners without drawing anything;
    /// clicks and selection happen only when code calls OnPointerClick or Select directly.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    /// <summary>Listeners called in order on Invoke.</summary>
    public class UnityEvent
    {
        readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => _listeners.Add(a);
        public void RemoveListener(UnityAction a) => _listeners.Remove(a);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke() { foreach (var a in _listeners.ToArray()) a(); }
    }

    public class UnityEvent<T>
    {
        readonly List<UnityAction<T>> _listeners = new List<UnityAction<T>>();
        public void AddListener(UnityAction<T> a) => _listeners.Add(a);
        public void RemoveListener(UnityAction<T> a) => _listeners.Remove(a);
        public void RemoveAllListeners() => _listeners.Clear();
        public void Invoke(T v) { foreach (var a in _listeners.ToArray()) a(v); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerEnter { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject g) => currentSelectedGameObject = g;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class MaskableGraphic : Graphic { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public float fillAmount { get; set; } = 1;
        public bool preserveAspect { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        /// <summary>
        /// Reads an Image from the same GameObject, unlike Unity, where image is targetGraphic cast
        /// to Image.
        /// </summary>
        public Image image => GetComponent<Image>();
        public void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    /// <summary>A button; its onClick runs when the player presses it (the host's "press").</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>
        /// Ignores eventData and any CanvasGroup, unlike Unity, which also requires a left-button
        /// click.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) { if (interactable && isActiveAndEnabled) onClick.Invoke(); }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : Events.UnityEvent<float> { }
        float _value;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public bool wholeNumbers { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get => _value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable
    {
        /// <summary>
        /// Stored unclamped, unlike Unity, which clamps value to 0..1.
        /// </summary>
        public float value { get; set; }
        public float size { get; set; }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : Events.UnityEvent<string> { }
        string _text = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnChangeEvent onEndEdit { get; set; } = new OnChangeEvent();
        /// <summary>
        /// Fires onValueChanged even for unchanged text and ignores characterLimit, unlike Unity,
        /// which returns early on equal text and truncates.
        /// </summary>
        public string text { get => _text; set { _text = value ?? ""; onValueChanged.Invoke(_text); } }
        public int characterLimit { get; set; }
        public bool isFocused => false;
        public void ActivateInputField() { }
    }

    public class ScrollRect : MonoBehaviour
    {
        public class ScrollRectEvent : Events.UnityEvent<Vector2> { }
        Vector2 _position;
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        /// <summary>
        /// Stores the position without moving content, unlike Unity.
        /// </summary>
        public Vector2 normalizedPosition { get => _position; set { _position = value; onValueChanged.Invoke(value); } }
        public float horizontalNormalizedPosition { get => _position.x; set => normalizedPosition = new Vector2(value, _position.y); }
        public float verticalNormalizedPosition { get => _position.y; set => normalizedPosition = new Vector2(_position.x, value); }
        public Vector2 velocity { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class LayoutElement : MonoBehaviour { }
    public class GridLayoutGroup : MonoBehaviour
    {
        public Vector2 cellSize { get; set; }
        public Vector2 spacing { get; set; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour { }
}
