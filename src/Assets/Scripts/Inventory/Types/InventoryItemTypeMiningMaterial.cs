/*
 * Inventory entry for a mined material, looked up by MiningMaterialType, which defaults to Clay.
 * Load copies the material's name and thumbnail from MiningController. Activate only runs the base
 * behaviour, since the type adds nothing of its own. The material is Limited, so its amount is
 * shown and a zero amount empties its bag slot. It is neither copyable nor usable.
 */
using JalleNor.PixCraft.World.Mining;

namespace JalleNor.PixCraft.Inventory.Types
{
    public class InventoryItemTypeMiningMaterial : InventoryItem
    {
        private MiningMaterialTypes _miningMaterialType = MiningMaterialTypes.Clay;

        public MiningMaterialTypes MiningMaterialType
        {
            get { return _miningMaterialType; }
            set { _miningMaterialType = value; }
        }

        public override void Load()
        {
            MiningMaterial miningMaterial = MiningController.Current.GetMiningMaterialByType(this.MiningMaterialType);
            this.Thumbnail = miningMaterial.Thumbnail;
            this.Name = miningMaterial.Name;
        }

        public override InventoryItemTypes InventoryItemType
        {
            get
            {
                return InventoryItemTypes.MiningMaterial;
            }
        }

        public override void Activate()
        {
            base.Activate();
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
                return false;
            }
        }
    }
}
