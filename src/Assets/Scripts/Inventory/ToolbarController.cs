/*
 * Holds the editor-assigned toolbar slots and lets other code place an item by slot index,
 * ignoring indices out of range.
 */
using JalleNor.PixCraft.Player;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.Inventory
{
    public class ToolbarController : MonoBehaviour
    {
        public static ToolbarController Current;

        public List<ToolbarSlot> Slots;

        public void SetSlotWithItem(InventoryItem item, int slotIndex)
        {
            if(slotIndex < 0 || slotIndex >= this.Slots.Count)
            {
                return;
            }

            this.Slots[slotIndex].SetInventoryItem(item);
        }

        void Awake()
        {
            Current = this;
        }
    }
}
