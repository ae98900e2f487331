namespace JalleNor.PixCraft.World.TerrainItems
{
    /// <summary>
    /// Defines what type of terrain item this is will map to how it is loaded, for example, from where
    /// and how they are built e.g. wall hanging item. The former defines which which slot in the chunk will 
    /// the building code look at for building this item type
    /// </summary>
    public enum TerrainItemCategories
    {
        /// <summary>
        /// Each category maps to its own chunk slot that is read when building items of that
        /// category.
        /// </summary>
        Flower,
        Tree,
        Block,
        WallHangingItem,
        Village,
        Plant
    }
}
