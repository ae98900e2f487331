namespace JalleNor.PixCraft.Items.TreasureChests
{
    /// <summary>
    /// The rarity of the items that the treasure chest contains
    /// </summary>
    public enum TreasureChestTypes
    {
        /// <summary>
        /// Values run from lowest to highest rarity, 0 to 3.
        /// </summary>
        Common, // used to determine what item are within chest
        Uncommon,
        Rare,
        Legendary
    }
}
