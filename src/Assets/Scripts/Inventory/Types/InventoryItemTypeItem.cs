/*
 * Inventory entry for a placeable item, referenced by its position in
 * ItemsController.Current.Items. Load copies that item's name and thumbnail, and Activate makes it
 * the world's current item to build with. Being Limited, its amount is shown and the bag hides it
 * at zero, and being not copyable, it is moved rather than copied.
 */
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.World;

namespace JalleNor.PixCraft.Inventory.Types
{
    public class InventoryItemTypeItem : InventoryItem
    {
        /// <summary>
        /// The default of -1 names no list entry, so the index must be set before Load.
        /// </summary>
        private int _itemControllerIndex = -1;

        public int ItemControllerIndex
        {
            get { return _itemControllerIndex; }
            set { _itemControllerIndex = value; }
        }

        public override void Load()
        {
            Item item = ItemsController.Current.Items[this.ItemControllerIndex];
            this.Thumbnail = item.Thumbnail;
            this.Name = item.Name;
        }

        public override InventoryItemTypes InventoryItemType
        {
            get
            {
                return InventoryItemTypes.Item;
            }
        }

        public override void Activate()
        {
            base.Activate();
            WorldController.Current.SetCurrentItemToBuildWith(this.ItemControllerIndex);
        }

        public override InventoryItemUsagePolicies UsagePolicy
        {
            get
            {
                return InventoryItemUsagePolicies.Limited;
            }
        }

        public override bool IsCopyable
        {
            get
            {
                return false;
            }
        }

        public override bool IsUsable
        {
            get
            {
                return true;
            }
        }
    }
}
