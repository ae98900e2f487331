/*
 * Drags a slot's item image with the pointer, in one of two modes chosen by CreateCopyForDrag. In
 * copy mode, OnBeginDrag shows a separate copy image, OnDrag moves it to the mouse, and OnEndDrag
 * hides it again. Outside copy mode, Update glides a set ImageToDrag back to OriginalDragPosition
 * once Dragging is false, then releases it. The static CurrentlyDraggedSlot names the drag source
 * so the target slot's InventoryItemDropController can place the item and then call
 * SetDropComplete here to settle what the source slot holds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JalleNor.PixCraft.Inventory
{
    public class InventoryItemDragController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Outside copy mode this image itself is moved, and its starting position and parent are
        /// recorded so it can be returned.
        /// </summary>
        public Image ImageToDragPrefab;
        public Image ImageToDragCopyPrefab;
        /// <summary>
        /// ToolBagController sets this to true for bag slots, and ToolbarSlot.SetInventoryItem
        /// overwrites it with the held item's IsCopyable.
        /// </summary>
        public bool CreateCopyForDrag = false;

        private Vector3 _originalDragPosition = new Vector3();

        private Image _imageToDrag;
        private Transform _originalParentTransform;
        private bool _dragging;

        /// <summary>
        /// Static so that a drop handler on a different slot can find the source. SetImageToDrag
        /// sets it and ReleaseImageToDrag clears it, so it only holds one drag at a time.
        /// </summary>
        private static ToolbarSlot _currentlyDraggedSlot = null;

        public static ToolbarSlot CurrentlyDraggedSlot
        {
            get { return _currentlyDraggedSlot; }
            set { _currentlyDraggedSlot = value; }
        }

        public Image ImageToDrag
        {
            get
            {
                return _imageToDrag;
            }

            set
            {
                _imageToDrag = value;
            }
        }

        public Vector3 OriginalDragPosition
        {
            get
            {
                return _originalDragPosition;
            }

            set
            {
                _originalDragPosition = value;
            }
        }

        public Transform OriginalParentTransform
        {
            get
            {
                return _originalParentTransform;
            }

            set
            {
                _originalParentTransform = value;
            }
        }

        public bool Dragging
        {
            get
            {
                return _dragging;
            }
            set
            {
                _dragging = value;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            ToolbarSlot slot = GetComponent<ToolbarSlot>();

            // Only copy mode starts a drag here. Otherwise nothing is set up, and OnDrag then sees
            // a null image and does nothing.
            if(!slot.GetComponent<InventoryItemDragController>().CreateCopyForDrag)
            {
                return;
            }

            this.SetImageToDrag();
            this.Dragging = true;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (this.ImageToDrag == null)
            {
                return;
            }

            this.SetImageToDragPosition();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            this.Dragging = false;

            // A copy image is released at once, while a moved original is left for Update to
            // return and release.
            if (this.CreateCopyForDrag)
            {
                this.ReleaseImageToDrag();
            }            
        }

        /// <summary>
        /// Called on the source slot's controller after the target slot already took the dragged
        /// item. replacementItem is the target's previous item, and this method decides what the
        /// source keeps. When dropComplete is false, nothing changes.
        /// </summary>
        public void SetDropComplete(bool dropComplete, InventoryItem replacementItem, ToolbarSlot droppedSlot)
        {
            if(dropComplete)
            {
                // The source item equals the target's previous item. The source is cleared unless
                // it is a copy source and the target is not one.
                if (CurrentlyDraggedSlot.CurrentItem == replacementItem)
                {
                    // Was a switch if we ain't a copy then set the new item after the switch!
                    // else do nothing.
                    if (!CurrentlyDraggedSlot.GetComponent<InventoryItemDragController>().CreateCopyForDrag ||
                        droppedSlot.GetComponent<InventoryItemDragController>().CreateCopyForDrag)
                    {
                            this.GetComponent<ToolbarSlot>().SetInventoryItem(null);
                    }                
                }
                else
                {
                    // Was not a switch so we need to record this data also.
                    // This unless we are a Copy!
                    if (!this.CreateCopyForDrag || this.CreateCopyForDrag && replacementItem != null)
                    {
                        this.GetComponent<ToolbarSlot>().SetInventoryItem(replacementItem);
                    }                    
                }
            }
        }

        void Update()
        {
            if (this.ImageToDrag == null || this.CreateCopyForDrag)
            {
                return;
            }

            if (!this.Dragging)
            {
                // Lerp keeps only a small share of the offset each frame: with deltaTime 0.02, t
                // is 0.01, so a 100-pixel offset shrinks to 1 pixel.
                Vector3 movement = Vector3.Lerp(this.OriginalDragPosition, this.ImageToDrag.transform.position, Time.deltaTime * 0.5f);
                this.ImageToDrag.transform.position = movement;
            }

            // Unity's Vector3 equality is approximate, so this fires once the image is back within
            // a tiny distance.
            if (this.OriginalDragPosition == this.ImageToDrag.transform.position)
            {
                this.ReleaseImageToDrag();
            }
        }

        void SetImageToDrag()
        {
            if (this.CreateCopyForDrag)
            {
                this.ImageToDrag = this.ImageToDragCopyPrefab;
                this.ImageToDrag.gameObject.SetActive(true);
            }
            else
            {
                this.ImageToDrag = this.ImageToDragPrefab;
                this.OriginalDragPosition = this.ImageToDrag.transform.position;
                this.OriginalParentTransform = this.ImageToDrag.transform.parent;
            }

            // The image goes under the bag's shared drag panel while dragging, and the doubled
            // scale is undone by the halving in ReleaseImageToDrag.
            this.ImageToDrag.transform.SetParent(ToolBagController.Current.ItemDragParentPanel.transform);
            this.ImageToDrag.transform.localScale *= 2f;
            // Turning off raycast blocking lets pointer events pass through the image to the slot
            // underneath, so that slot's OnDrop can fire.
            this.ImageToDrag.GetComponent<CanvasGroup>().blocksRaycasts = false;

            CurrentlyDraggedSlot = GetComponent<ToolbarSlot>();
        }

        void ReleaseImageToDrag()
        {
            if (this.ImageToDrag == null)
            {
                return;
            }

            Vector3 newImageDraggingTransform = this.ImageToDrag.transform.position;
            newImageDraggingTransform.z++;
            this.ImageToDrag.transform.position = newImageDraggingTransform;
            this.ImageToDrag.transform.localScale /= 2f;
            this.ImageToDrag.transform.SetParent(this.OriginalParentTransform);
            this.ImageToDrag.GetComponent<CanvasGroup>().blocksRaycasts = true;

            if (this.CreateCopyForDrag)
            {
                this.ImageToDrag.gameObject.SetActive(false);
            }            

            this.ImageToDrag = null;
            this.OriginalParentTransform = null;
            CurrentlyDraggedSlot = null;
        }

        void SetImageToDragPosition()
        {
            // Only x and y follow the mouse's screen position; z keeps the image's current depth.
            this.ImageToDrag.transform.position = new Vector3(UnityEngine.Input.mousePosition.x,
                    UnityEngine.Input.mousePosition.y, this.ImageToDrag.transform.position.z);
        }
    }
}
