/*
 * Builds a fixed grid of Capacity bag slots and shows one inventory category at a time. Start
 * creates the slots once, then selects the starting page. SetPage records the category, disables
 * only that page's button and calls RefreshPageSlots, which refreshes Inventory.Current's amounts
 * and loads that category's items into the slots in list order. The static Current, set in Awake,
 * is what drag controllers use to reach ItemDragParentPanel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.Inventory.Types;
using JalleNor.PixCraft.Localization;

namespace JalleNor.PixCraft.Inventory
{
    public class ToolBagController : MonoBehaviour
    {
        /// <summary>
        /// Holds the last instance that ran Awake.
        /// </summary>
        public static ToolBagController Current;

        public GameObject ToolBarSlotItemPrefab;
        public GameObject panelItemsContainer;
        /// <summary>
        /// RefreshPageSlots indexes Slots from 0 to Capacity minus 1, so Capacity must not exceed
        /// the number of slots CreateSlots made.
        /// </summary>
        public int Capacity = 50;
        public Button buttonBlockType;
        public Button buttonTerrainItemType;
        public Button buttonToolType;
        public Button buttonMiningMaterialType;
        public Button buttonItemType;

        public InventoryItemTypes CurrentPageType = InventoryItemTypes.Block;

        public GameObject ItemDragParentPanel;

        private List<ToolbarSlot> _slots = new List<ToolbarSlot>();

        public List<ToolbarSlot> Slots
        {
            get { return _slots; }
            set { _slots = value; }
        }

        #region Buttons

        /// <summary>
        /// Accepts int values that are mapped into the InventoryItemTypes value to set the correct page.
        /// </summary>
        /// <param name="currentPage"></param>
        public void SetPage(int currentPage)
        {
            // A C# enum cast does not check the value, so an int outside InventoryItemTypes passes
            // through unchanged.
            SetPage((InventoryItemTypes)currentPage);
        }

        public void SetPage(InventoryItemTypes currentPage)
        {
            // Any is not a page, so it is ignored and the current page stays.
            if(currentPage == InventoryItemTypes.Any)
            {
                return;
            }

            this.CurrentPageType = currentPage;

            this.buttonBlockType.interactable = !(this.CurrentPageType == InventoryItemTypes.Block);
            this.buttonTerrainItemType.interactable = !(this.CurrentPageType == InventoryItemTypes.TerrainItem);
            this.buttonToolType.interactable = !(this.CurrentPageType == InventoryItemTypes.Tool);
            this.buttonMiningMaterialType.interactable = !(this.CurrentPageType == InventoryItemTypes.MiningMaterial);
            this.buttonItemType.interactable = !(this.CurrentPageType == InventoryItemTypes.Item);

            this.RefreshPageSlots();
        }

        public void OnDisplay()
        {
            this.RefreshPageSlots();
        }

        #endregion

        #region Unity

        void Awake()
        {
            Current = this;
        }

        void Start()
        {
            this.CreateSlots();
            this.SetPage(this.CurrentPageType);
        }

        #endregion

        void RefreshPageSlots()
        {
            // Amounts are updated before the list is read, so the zero-amount check below sees
            // current values.
            Inventory.Current.UpdateInventoryAmounts(CurrentPageType);
            List<InventoryItem> pageItems = Inventory.Current.Items[CurrentPageType];

            for (int i = 0; i < this.Capacity; ++i)
            {
                // The accepted type is set before the item because SetInventoryItem rejects items
                // of any other type.
                this.Slots[i].AcceptedItemTypes = this.CurrentPageType;

                if (i < pageItems.Count)
                {
                    // For these Limited categories, an entry with Amount 0 shows as an empty slot
                    // but keeps its index. For example, items A(3), B(0), C(5) fill the slots as
                    // A, empty, C.
                    if(CurrentPageType == InventoryItemTypes.MiningMaterial ||
                        CurrentPageType == InventoryItemTypes.Item)
                    {
                        if(pageItems[i].Amount == 0)
                        {
                            this.Slots[i].SetInventoryItem(null);
                        }
                        else
                        {
                            this.Slots[i].SetInventoryItem(pageItems[i]);
                        }
                        
                    }
                    else
                    {
                        this.Slots[i].SetInventoryItem(pageItems[i]);
                    }
                }
                else
                {
                    // Slots past the end of the page's list are cleared, and items beyond Capacity
                    // are not shown.
                    this.Slots[i].SetInventoryItem(null);
                }
            }
        }

        void CreateSlots()
        {
            // Only create once!
            if (this.Slots.Count > 0)
            {
                return;
            }

            for (int i = 0; i < this.Capacity; ++i)
            {
                GameObject itemGO = Instantiate(this.ToolBarSlotItemPrefab);
                itemGO.transform.SetParent(this.panelItemsContainer.transform);

                ToolbarSlot slot = itemGO.GetComponent<ToolbarSlot>();
                slot.SlotIndex = i;
                // Every bag slot starts in copy mode until an item sets the flag from its
                // IsCopyable.
                itemGO.GetComponent<InventoryItemDragController>().CreateCopyForDrag = true;

                this.Slots.Add(slot);
            }
        }
    }
}
