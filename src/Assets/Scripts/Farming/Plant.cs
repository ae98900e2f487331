/*
 * A serializable plant definition made of a name, a type and ordered growth levels.
 * FirstLevelTerrainItemType reads Levels[0], so Levels must contain at least one entry.
 */
using System;
using System.Collections.Generic;
using JalleNor.PixCraft.World.TerrainItems;

namespace JalleNor.PixCraft.Farming
{
    [Serializable]
    public struct Plant
    {
        public TerrainItemTypes FirstLevelTerrainItemType
        {
            get {
                return Levels[0].TerrainItemType;
            }
        }
        public String Name;
        public PlantTypes Type;
        public List<PlantLevel> Levels;
    }
}
