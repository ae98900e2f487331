namespace JalleNor.PixCraft.World.TypesOfBlocks
{
    /// <summary>
    /// Shapes describe the mesh shape of a block
    /// </summary>
    public enum BlockShapes : byte
    {
        Block = 0, // Can print 4 different textures. Triggers sideways translation on texture
        /// <summary>
        /// Each base shape is followed by its Half and Thin variants, numbered consecutively.
        /// </summary>
        BlockHalf = 1,
        BlockThin = 2,
        Stair2 = 3,
        /// <summary>
        /// Value 4 is unused, so code iterating shapes from 0 to 19 must skip it.
        /// </summary>
        SlopeHigh = 5, // Note no 4
        SlopeHighHalf = 6,
        SlopeHighThin = 7,
        SlopeMid = 8,
        SlopeMidHalf = 9,
        SlopeMidThin = 10,
        SlopeLow = 11,
        SlopeLowHalf = 12,
        SlopeLowThin = 13,
        Half = 14, // Wall 
        HalfHalf = 15,
        HalfThin = 16,
        Flat = 17, // water
        FlatHalf = 18,
        FlatThin = 19
    }
}
