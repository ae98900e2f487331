/*
 * Inventory entry for a terrain item chosen by TerrainItemType. Activate makes it the world's
 * current terrain item to build with. The entry is Unlimited, copyable and usable.
 */
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.TerrainItems;

namespace JalleNor.PixCraft.Inventory.Types
{
    public class InventoryItemTypeTerrainItem : InventoryItem
    {
        private TerrainItemTypes _terrainItemType;

        public TerrainItemTypes TerrainItemType
        {
            get { return this._terrainItemType; }
            set { this._terrainItemType = value; }
        }

        /// <summary>
        /// Load leaves Name and Thumbnail unchanged for None or for a terrain item that is not
        /// user-buildable. Only buildable types get their display data from TerrainItemController.
        /// </summary>
        public override void Load()
        {
            if (this.TerrainItemType == TerrainItemTypes.None)
            {
                return;
            }

            TerrainItem terrainItem = TerrainItemController.Current.GetTerrainItemByType(this.TerrainItemType);

            if (!terrainItem.IsUserBuildable)
            {
                return;
            }

            this.Thumbnail = terrainItem.Thumbnail;
            this.Name = terrainItem.Name;
        }

        public override InventoryItemTypes InventoryItemType
        {
            get
            {
                return InventoryItemTypes.TerrainItem;
            }
        }

        public override void Activate()
        {
            base.Activate();
            WorldController.Current.SetCurrentTerrainItemToBuildWith(this.TerrainItemType);
        }

        public override InventoryItemUsagePolicies UsagePolicy
        {
            get
            {
                return InventoryItemUsagePolicies.Unlimited;
            }
        }

        public override bool IsCopyable
        {
            get
            {
                return true;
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
