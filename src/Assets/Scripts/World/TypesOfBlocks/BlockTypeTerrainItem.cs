/*
 * Block type for one cell of a terrain item. It records which TerrainItem it belongs to and its
 * pattern item index, and takes damage through a mining material chosen by the item's category.
 * The material and starting HP come from MiningController.Current: they are looked up in Setup,
 * and again on an attack while still unset, which covers blocks whose TerrainItem is assigned
 * after Setup. Only the pattern item index is saved and loaded, and the virtual members let
 * BlockTypePlant add more slots.
 */
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using System.IO;
using UnityEngine;

namespace JalleNor.PixCraft.World.TypesOfBlocks
{
    public class BlockTypeTerrainItem : IBlockType, IAttackableBlockType
    {
        private TerrainItem _terrainItem;
        private int _patternItemIndex;
        private MiningMaterial _material;
        private int _hp;

        public virtual int DataLength
        {
            get
            {
                return 4;
            }
        }

        public TerrainItem TerrainItem
        {
            get
            {
                return _terrainItem;
            }
            set
            {
                _terrainItem = value;
            }
        }

        public int PatternItemIndex
        {
            get
            {
                return _patternItemIndex;
            }
            set
            {
                _patternItemIndex = value;
            }
        }

        public MiningMaterial Material
        {
            get
            {
                return _material;
            }
            private set
            {
                _material = value;
            }
        }

        public int HP
        {
            get
            {
                return _hp;
            }
            set
            {
                _hp = value;
            }
        }

        public void Setup()
        {
            SetupMiningMaterial();
        }

        /// <summary>
        /// If no material is found, HP stays at its current value, 0 on a new block. With a
        /// non-negative power, the first attack then already returns true.
        /// </summary>
        public bool HandleAttack(int power)
        {
            if(Material == null)
            {
                SetupMiningMaterial();
            }

            HP -= power;
            if (HP < 0)
            {
                HP = 0;
            }

            return HP == 0;
        }

        public virtual void WriteSaveData(int dataIndex, BinaryWriter writer)
        {
            if(dataIndex == 0)
            {
                writer.Write(PatternItemIndex);
            }
        }

        public virtual void SetSaveData(string data)
        {
            // A string that does not parse sets the index to 0.
            int.TryParse(data, out _patternItemIndex);
        }

        private void SetupMiningMaterial()
        {
            if(TerrainItem == null)
            {
                return;
            }

            // Requires MiningController.Current to be set. A null lookup leaves Material and HP
            // unchanged.
            MiningMaterial miningMaterial = MiningController.Current.GetMiningMaterialByTerrainItemCategory(TerrainItem.TerrainItemCategory);
            if (miningMaterial == null)
            {
                return;
            }

            Material = miningMaterial;
            HP = Material.StartingHP;
        }
    }
}
