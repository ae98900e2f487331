namespace JalleNor.PixCraft.Inventory
{
    /// <summary>
    /// Defines how the item can be used
    /// </summary>
    public enum InventoryItemUsagePolicies
    {
        /// <summary>
        /// Unlimited is 0, so an unassigned policy defaults to Unlimited.
        /// </summary>
        Unlimited,
        Limited
    }
}
