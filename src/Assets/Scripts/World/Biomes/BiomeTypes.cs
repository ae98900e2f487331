namespace JalleNor.PixCraft.World.Biomes
{
    /// <summary>
    /// Defines which shape and type given a block keys for a position within each chunk
    /// </summary>
    public enum BiomeTypes
    {
        /// <summary>
        /// Values are explicit and contiguous from 0 to 14. Keep them fixed when adding biomes.
        /// </summary>
        DeepOcean = 0,
        Ocean = 1,
        Islands = 2,
        GrassLand = 3,
        Meadow = 4,
        Swamp = 5,
        Desert = 6,
        SnowField = 7,
        Forest = 8,
        Hills = 9,
        HillsForest = 10,
        HillsSnowField = 11,
        Mountainous = 12,
        MountainousSnowField = 13,
        Volcanic = 14
    }
}
