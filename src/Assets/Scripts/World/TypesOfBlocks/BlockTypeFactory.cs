/*
 * Maps a BlockTypes value, and for terrain items also a TerrainItemTypes value, to a new
 * IBlockType instance. It calls Setup on that instance before returning it, and each call creates
 * a fresh object.
 */
using JalleNor.PixCraft.World.TerrainItems;
using UnityEngine;

namespace JalleNor.PixCraft.World.TypesOfBlocks
{
    public static class BlockTypeFactory
    {
        /// <summary>
        /// terrainItemType is read only when type is TerrainItem. An unlisted type is logged and
        /// yields null with no Setup call, so callers must be ready for null.
        /// </summary>
        public static IBlockType CreateBlockType(BlockTypes type, TerrainItemTypes terrainItemType)
        {
            IBlockType result = null;

            switch(type)
            {
                case BlockTypes.Unknown:
                {
                    result = new BlockTypeUnknown();
                    break;
                }
                case BlockTypes.Empty:
                {
                    result = new BlockTypeEmpty();
                    break;
                }
                case BlockTypes.Ground:
                {
                    result = new BlockTypeGround();
                    break;
                }
                case BlockTypes.TerrainItem:
                {
                    result = GetTerrainItemDataTypeFromTerrainItemType(terrainItemType);
                    break;
                }
                case BlockTypes.MinedMaterial:
                {
                    result = new BlockTypeMiningMaterial();
                    break;
                }
                default:
                {
                    Debug.LogErrorFormat("Unkown block type: '{0}'", type);
                    break;
                }
            }

            if(result != null)
            {
                // Setup runs here, before the caller can assign fields such as TerrainItem. A new
                // BlockTypeTerrainItem therefore finds no TerrainItem in Setup and gets no
                // material until its first HandleAttack.
                result.Setup();
            }

            return result;
        }

        /// <summary>
        /// The six listed grass stages get BlockTypePlant, which adds level, moisture and plant
        /// type fields; every other terrain item type gets BlockTypeTerrainItem.
        /// </summary>
        private static IBlockType GetTerrainItemDataTypeFromTerrainItemType(TerrainItemTypes terrainItemType)
        {
            if(terrainItemType == TerrainItemTypes.Vegitation_Grass1_Stage1 ||
               terrainItemType == TerrainItemTypes.Vegitation_Grass1_Stage2 ||
               terrainItemType == TerrainItemTypes.Vegitation_Grass2_Stage1 ||
               terrainItemType == TerrainItemTypes.Vegitation_Grass2_Stage2 ||
               terrainItemType == TerrainItemTypes.Vegitation_Grass3_Stage1 ||
               terrainItemType == TerrainItemTypes.Vegitation_Grass3_Stage2)
            {
                return new BlockTypePlant();
            }

            return new BlockTypeTerrainItem();
        }
    }
}
