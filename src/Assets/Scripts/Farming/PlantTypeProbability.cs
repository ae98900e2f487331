using System;
namespace JalleNor.PixCraft.Farming
{
    [Serializable]
    /// <summary>
    /// Defines probability when choosing this plant type
    /// </summary>
    public struct PlantTypeProbability
    {
        public string Name;
        public PlantTypes PlantType;
        /// <summary>
        /// The chance of picking PlantType. Nothing here bounds it or checks that the values sum to
        /// one.
        /// </summary>
        public float Probability;
    }
}
