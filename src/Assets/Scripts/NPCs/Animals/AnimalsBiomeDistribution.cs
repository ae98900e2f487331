using System;
using JalleNor.PixCraft.World.Biomes;
namespace JalleNor.PixCraft.NPCs.Animals
{
    [Serializable]
    /// <summary>
    /// For each BiomeType, this defines how many animals should be sport per chunk
    /// </summary>
    public struct AnimalsBiomeDistribution
    {
        public string Name;
        public BiomeTypes BiomeType;
        public AnimalController AnimalPrefab;
        public float NumberPerChunk; /// Can be decimal number. 0.5 will result in 50% chance per chunk that an animal is spawned
        /// <summary>
        /// This caps the total across the biome, so it can stop NumberPerChunk spawns before every
        /// chunk gets its share.
        /// </summary>
        public int NumberPerBiome; /// max number spawned in a given biome world space
    }
}
