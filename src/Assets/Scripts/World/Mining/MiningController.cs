 /*
  * Unity component holding the material list and the mapping from terrain item categories to
  * material types, reached through the static Current that Awake sets. Start sets up every
  * material's block details with the tile grid of the default block pack. Category lookups go from
  * category to type through the mapping, then from type to material.
  */
 using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.TerrainItems;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace JalleNor.PixCraft.World.Mining
{
    public class MiningController : MonoBehaviour
    {
        public static MiningController Current;

        public List<MiningMaterial> Materials;
        public List<TerrainItemTypeMiningMaterial> TerrainItemMiningMaterials;      

        public MiningMaterial GetMiningMaterialByType(MiningMaterialTypes type)
        {
            // SingleOrDefault returns null when no material has this type and throws if two share
            // it.
            return Materials.Where(m => m.Type == type).SingleOrDefault();
        }

        public MiningMaterial GetMiningMaterialByTerrainItemCategory(TerrainItemCategories terrainItemCategory)
        {
            //first, get the Material type that is represented by the terrain item category
            MiningMaterialTypes type = TerrainItemMiningMaterials.Where(m => m.TerrainItemCategory == terrainItemCategory).Select(m => m.MiningMaterialType).SingleOrDefault();

            return GetMiningMaterialByType(type);
        }

        /// <summary>
        /// Mined-material blocks always count; terrain-item blocks count only if their item's
        /// category has a mapping entry; any other block does not.
        /// </summary>
        public bool DoesBlockCountAsMiningMaterial(Block block)
        {
            if (block.BlockType == BlockTypes.MinedMaterial)
            {
                return true;
            }
            else if (block.BlockType == BlockTypes.TerrainItem)
            {
                TerrainItem ti = TerrainItemController.Current.GetTerrainItemByType(block.TerrainItemType);
                if (ti != null)
                {
                    for (int i = 0; i < TerrainItemMiningMaterials.Count; i++)
                    {
                        if (TerrainItemMiningMaterials[i].TerrainItemCategory == ti.TerrainItemCategory)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        private void Awake()
        {
            Current = this;
        }

        private void Start()
        {
            BlockPack.BlockPack selectedPack = BlockPackController.Current.Packs[BlockPackController.Current.DefaultBlockPackIndex];
            foreach (MiningMaterial material in Materials)
            {
                material.SetupDetails(selectedPack.WidthInTiles, selectedPack.HeightInTiles);
            }       
        }
    }
}
