/*
 * Displays one slot: its held item's name, thumbnail and, for Limited items, amount. When empty,
 * it shows a localized empty-slot text and an empty sprite. SetInventoryItem is the single setter
 * used by the bag, the toolbar and drag and drop code, and it also copies the item's IsCopyable
 * into the sibling drag controller. ActivateCurrentItem activates the held item and plays the
 * selection sound.
 */
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Player;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Inventory
{
    [System.Serializable]
    public class ToolbarSlot : LocalizedUIComponent
    {
        #region Properties

        /// <summary>
        /// Acepted item types for this slot.
        /// </summary>
        public InventoryItemTypes AcceptedItemTypes = InventoryItemTypes.Any;
        public Text textName;
        public Image imageThumbnail;
        public Image imageThumbnailDraggable;
        public Text textAmount;
        public Sprite spriteEmptySlotImage;
        public string EmptySlotTextKey = "text.Empty";
        public int SlotIndex;

        /// <summary>
        /// The curerntly held item.
        /// </summary>
        public InventoryItem CurrentItem = null;

        #endregion

        public bool SetInventoryItem(InventoryItem item)
        {
            bool itemSet = false;

            // A slot limited to one type rejects an item of another type, returning false without
            // changing CurrentItem or the display. A null item is always accepted and clears the
            // slot.
            if (item != null && this.AcceptedItemTypes != InventoryItemTypes.Any && this.AcceptedItemTypes != item.InventoryItemType) return false;
            CurrentItem = item;           

            if (item != null)
            {
                if (this.AcceptedItemTypes == InventoryItemTypes.Any ||
                    this.AcceptedItemTypes == CurrentItem.InventoryItemType)
                {
                    this.textName.text = CurrentItem.Name;
                    this.imageThumbnail.sprite = CurrentItem.Thumbnail;
                    this.imageThumbnailDraggable.sprite = CurrentItem.Thumbnail;
                    itemSet = true;
                    // The drag mode follows the item, so a Block or TerrainItem drags a copy while
                    // an Item or MiningMaterial does not.
                    GetComponent<InventoryItemDragController>().CreateCopyForDrag = item.IsCopyable;

                    Text amountText = this.textAmount;
                    // The amount label is shown only for Limited items and is hidden for Unlimited
                    // ones.
                    amountText.enabled = CurrentItem.UsagePolicy == InventoryItemUsagePolicies.Limited;
                    
                    if(CurrentItem.UsagePolicy == InventoryItemUsagePolicies.Limited)
                    {
                        amountText.text = CurrentItem.Amount.ToString();
                    }
                }
            }
            
            if (!itemSet)
            {
                // RefreshLanguage writes the localized empty-slot text into the name label.
                this.RefreshLanguage();
                this.imageThumbnail.sprite = this.spriteEmptySlotImage;
                this.imageThumbnailDraggable.sprite = this.spriteEmptySlotImage;

                Text amountText = this.textAmount;
                amountText.enabled = false;
            }

            return itemSet;
        }

        public void ActivateCurrentItem()
        {
            if(this.CurrentItem == null)
            {
                return;
            }

            this.CurrentItem.Activate();
            
            Player.PlayerScopeSoundController.Current.PlayUIChangeSelectedItemSound();
        }

        public override void RefreshLanguage()
        {
            this.textName.text = Localization.LocalizationController.Current.GetValue(this.EmptySlotTextKey);
        }

        void Start()
        {
            // This applies any CurrentItem assigned before Start, so the display matches it from
            // the first frame.
            this.SetInventoryItem(this.CurrentItem);
        }
    }
}
