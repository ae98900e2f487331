namespace JalleNor.PixCraft.World.Mining
{
    /// <summary>
    /// These materials are for tools, techonology, resources and crafting
    /// </summary>
    public enum MiningMaterialTypes
    {
        /// <summary>
        /// Wood is 0, the default for an unset material field.
        /// </summary>
        Wood,
        Stone,
        Iron,
        Copper,
        Clay,
        Diamond
    }
}
