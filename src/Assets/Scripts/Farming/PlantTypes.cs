namespace JalleNor.PixCraft.Farming
{
    /// <summary>
    /// Types of plant that can grow in a biome, but note that this is not suffixed by whether its a sapling, seed, young or adult plant
    /// </summary>
    public enum PlantTypes
    {
        /// <summary>
        /// None is -1, so Grass1, the first real plant, keeps the value 0.
        /// </summary>
        None=-1,
        Grass1,
        Grass2,
        Grass3
    }
}
