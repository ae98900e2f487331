using JalleNor.PixCraft.World.TerrainItems;
namespace JalleNor.PixCraft.World.Mining
{
    [System.Serializable]
    /// <summary>
    /// Defines how a given terrain type maps to a material, which means that when
    /// terrain is removed the appropriate materials are spawned in its place
    /// </summary>
    public struct TerrainItemTypeMiningMaterial
    {
        /// <summary>
        /// Name is only a label. Lookups match on TerrainItemCategory, and a category listed twice
        /// makes MiningController throw.
        /// </summary>
        public string Name;
        public MiningMaterialTypes MiningMaterialType;
        public TerrainItemCategories TerrainItemCategory;
    }
}
