namespace JalleNor.PixCraft.Graphics
{
    /// <summary>
    /// Graphics level for entire game
    /// </summary>
    public enum GraphicsLevels
    {
        /// <summary>
        /// Values run 0 to 2 in ascending quality, so reordering changes their numeric values.
        /// </summary>
        Low,
        Medium,
        High
    }
}
