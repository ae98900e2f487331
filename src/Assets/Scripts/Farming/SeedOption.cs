using System;
namespace JalleNor.PixCraft.Farming
{
    [Serializable]
    /// <summary>
    /// Used when harvesting plants, defines item type and probability of receiving
    /// </summary>
    public struct SeedOption
    {
        public PlantTypes PlantType;
        /// <summary>
        /// The chance of getting this PlantType as a seed when a plant is harvested.
        /// </summary>
        public float Possibility;
    }
}
