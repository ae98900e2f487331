namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Column of each flag in a row of Block.BooleanData
    /// </summary>
    public enum BooleanDataIndex : byte
    {
        /// <summary>
        /// These values are column positions in each row; renumbering them reorders every stored
        /// flag.
        /// </summary>
        IsBlockSolidIndex = 0,
        IsBlockEmptyIndex = 1,
        IsBlockTransparentIndex = 2
    }
}
