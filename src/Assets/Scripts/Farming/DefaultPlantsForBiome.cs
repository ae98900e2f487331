using System.Collections.Generic;
using System;
using JalleNor.PixCraft.World.Biomes;
namespace JalleNor.PixCraft.Farming
{
    [Serializable]
    /// <summary>
    /// This struct defines what terrain item types are normally found in a specific BiomeTypes and their probability to be spawned
    /// </summary>
    public struct DefaultPlantsForBiome
    {
        /// <summary>
        /// PlantTypes holds the candidate plants for BiomeType, each with its own spawn
        /// probability.
        /// </summary>
        public string Name;
        public BiomeTypes BiomeType;
        public List<PlantTypeProbability> PlantTypes;
    }
}
