namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// This enum defined in block are in this game
    /// </summary>
    public enum BlockTypes : byte
    {
        /// <summary>
        /// Unknown is 0, so zeroed byte data reads as Unknown.
        /// </summary>
        Unknown,
        Empty,
        Ground,
        TerrainItem,
        MinedMaterial
    }
}
