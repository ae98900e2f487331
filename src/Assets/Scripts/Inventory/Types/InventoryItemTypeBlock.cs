/*
 * Inventory entry for a building block identified by BlockKey. Load takes the name and thumbnail
 * from the block pack, and Activate, after the base call, makes this block the world's current one
 * to build with. It is Unlimited, copyable and usable.
 */
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World;

namespace JalleNor.PixCraft.Inventory.Types
{
    public class InventoryItemTypeBlock : InventoryItem
    {
        private int _blockKey;

        public int BlockKey
        {
            get { return this._blockKey; }
            set { this._blockKey = value; }
        }

        public override void Load()
        {
            // BlockKey must be set before Load, because the name and thumbnail come from this
            // lookup.
            BlockDetail block = BlockPackController.Current.GetBlockByKey(this.BlockKey);
            this.Thumbnail = block.Thumbnail;
            this.Name = block.Name;
        }

        public override InventoryItemTypes InventoryItemType
        {
            get
            {
                return InventoryItemTypes.Block;
            }
        }

        public override void Activate()
        {
            base.Activate();
            WorldController.Current.SetCurrentBlockToBuildWithKey(this.BlockKey);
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
