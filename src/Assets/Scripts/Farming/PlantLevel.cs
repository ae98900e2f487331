using System;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.TerrainItems;
namespace JalleNor.PixCraft.Farming
{
    [Serializable]
    /// <summary>
    /// When a plant is at a given level, it requires water to get to the next level
    /// It relates the plant level to the terrain item loaded
    /// </summary>
    public struct PlantLevel
    {
        public string Name;
        public int MoisturePerDay;
        /// <summary>
        /// The moisture gathered at this level before the plant advances to the next level.
        /// </summary>
        public int RequiredMoistureToNextLevel;
        public TerrainItemTypes TerrainItemType;
    }
}
