namespace JalleNor.PixCraft.Inventory
{
    /// <summary>
    /// Category that the item belongs to
    /// </summary>
    public enum InventoryItemTypes // This order important when describing inventory positions. Any needs to be zero
    {
        /// <summary>
        /// Any must stay first so its value is zero, the default for an unset field.
        /// </summary>
        Any, // can hold any kind of item
        Block,
        Tool,
        TerrainItem,
        MiningMaterial,
        Item
    }
}
