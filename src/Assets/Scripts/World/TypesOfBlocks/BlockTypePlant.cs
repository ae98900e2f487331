/*
 * Extends the terrain item block with a growth level, a moisture level and a plant type, using
 * four save slots. Slot 0 is the pattern item index written by the base class, and slots 1 to 3
 * hold the three plant fields as ints. SetSaveData reads the same four values back from one
 * semicolon-separated string.
 */
using JalleNor.PixCraft.Farming;
using System;
using System.IO;

namespace JalleNor.PixCraft.World.TypesOfBlocks
{
    /// <summary>
    /// Block type of a planted plant.
    /// </summary>
    public class BlockTypePlant : BlockTypeTerrainItem
    {
        // these variables are in addition to all the variables of BlockTypeTerrainItem 
        private int _currentLevel;
        private int _currentMoistureLevel;
        private PlantTypes _plantType;

        public override int DataLength
        {
            get
            {
                return 4;
            }
        }

        public int CurrentLevel
        {
            get
            {
                return _currentLevel;
            }
            set
            {
                _currentLevel = value;
            }
        }

        public int CurrentMoistureLevel
        {
            get
            {
                return _currentMoistureLevel;
            }
            set
            {
                _currentMoistureLevel = value;
            }
        }

        public PlantTypes PlantType
        {
            get
            {
                return _plantType;
            }
            set
            {
                _plantType = value;
            }
        }

        public override void WriteSaveData(int dataIndex, BinaryWriter writer)
        {
            // Slot 0 delegates to the base class, so the pattern item index comes first, in the
            // same order SetSaveData reads the parts.
            if(dataIndex == 0)
            {
                base.WriteSaveData(dataIndex, writer);
            }
            else if(dataIndex == 1)
            {
                writer.Write(CurrentLevel);
            }
            else if(dataIndex == 2)
            {
                writer.Write(CurrentMoistureLevel);
            }
            else if(dataIndex == 3)
            {
                writer.Write((int)PlantType);
            }
        }

        /// <summary>
        /// Needs at least four parts, or indexing parts[1] to parts[3] throws. Any part that fails
        /// to parse leaves its field at 0, since TryParse writes 0 on failure. Example: "2;3;1;4"
        /// sets pattern item index 2, level 3, moisture 1 and plant type 4.
        /// </summary>
        public override void SetSaveData(string data)
        {
            // format is "data;current_level;current_moisture_level;PlantTypes"
            string[] parts = data.Split(new char[] { ';' });

            base.SetSaveData(parts[0]);

            int.TryParse(parts[1], out _currentLevel);
            int.TryParse(parts[2], out _currentMoistureLevel);
            int plantType = 0;
            int.TryParse(parts[3], out plantType);
            PlantType = (PlantTypes)plantType;
        }
    }
}
