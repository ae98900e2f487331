/*
 * Block holding a mining material and its remaining hit points. Attacks lower HP, and the UVs
 * switch to the damaged detail once HP drops to 30% of the material's starting HP. Setup does
 * nothing, so SetMaterial must be called before WriteSaveData, which reads Material.Type without a
 * null check.
 */
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.Mining;
using System;
using System.Collections.Generic;

namespace JalleNor.PixCraft.World.TypesOfBlocks
{
    public class BlockTypeMiningMaterial : IBlockType, IAttackableBlockType
    {
        private MiningMaterial _material;
        private int _hp;

        public int DataLength
        {
            get
            {
                return 4;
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
        }

        public void SetMaterial(MiningMaterial material)
        {
            Material = material;
            HP = Material.StartingHP;
        }

        public List<BlockDetailUV> GetCurrentUVs()
        {
            // Example: with StartingHP 100, an HP of 30 or less selects the damaged UVs and an HP
            // of 31 the undamaged ones. With no material the result is null.
            bool isDamaged = Material == null ? false : HP <= Material.StartingHP * 0.3f;
            return Material == null ? null : isDamaged ? Material.DamagedDetail.UVs : Material.UndamagedDetail.UVs;
        }

        public bool HandleAttack(int power)
        {
            // HP is clamped at 0, so the result is true whenever the block has reached 0. For
            // example, HP 5 hit with power 8 becomes 0 and returns true.
            HP -= power;
            if(HP < 0)
            {
                HP = 0;
            }

            return HP == 0;
        }

        public void WriteSaveData(int dataIndex, System.IO.BinaryWriter writer)
        {
            // Only index 0 writes anything, the material type as an int; other indexes write
            // nothing.
            if(dataIndex == 0)
            {
                writer.Write((int)Material.Type);
            }
        }

        public void SetSaveData(string data)
        {
        }
    }
}
