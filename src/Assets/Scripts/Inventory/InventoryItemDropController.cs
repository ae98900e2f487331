/*
 * Handles a drop on a slot by putting the dragged slot's item into it. It then passes the result
 * and the slot's previous item to the source's drag controller, which settles the source.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace JalleNor.PixCraft.Inventory
{
    public class InventoryItemDropController : MonoBehaviour, IDropHandler
    {
        public void OnDrop(PointerEventData eventData)
        {
            // Drops with no drag in progress, or from an empty source slot, are ignored.
            if (InventoryItemDragController.CurrentlyDraggedSlot == null ||
                InventoryItemDragController.CurrentlyDraggedSlot.CurrentItem == null)
            {
                return;
            }

            ToolbarSlot thisSlot = GetComponent<ToolbarSlot>();

            InventoryItem previousItem = thisSlot.CurrentItem;

            // This is false when the slot's AcceptedItemTypes rejects the item, and then
            // SetDropComplete leaves the source unchanged.
            bool validSlotAssignment = thisSlot.SetInventoryItem(InventoryItemDragController.CurrentlyDraggedSlot.CurrentItem);

            InventoryItemDragController dragController = InventoryItemDragController.CurrentlyDraggedSlot.GetComponent<InventoryItemDragController>();
            dragController.SetDropComplete(validSlotAssignment, previousItem, thisSlot);
        }
    }
}
