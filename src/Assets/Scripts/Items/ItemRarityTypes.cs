namespace JalleNor.PixCraft.Items
{
    /// <summary>
    /// Describes the rarity of an item. For example, that which is found within a treasure chest
    /// </summary>
    public enum ItemRarityTypes
    {
        /// <summary>
        /// The order is not rising rarity, since Epic comes after System.
        /// </summary>
        Common,
        Uncommon,
        Rare,
        Legendary,
        System,
        Epic // after System so the saved numbers keep their meaning
    }
}
