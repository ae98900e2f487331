/*
 * Describes a block texture atlas: materials for low and high graphics modes plus collections of
 * block details laid out on a WidthInTiles by HeightInTiles grid; Setup pushes that grid size down
 * to every detail's UVs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.BlockPack
{
    [System.Serializable]
    public class BlockPack
    {
        public string Name;        
        public Material MaterialLowGraphicsMode;
        public Material MaterialHighGraphicsMode;
        public List<BlockCollection> Collections;
        public int WidthInTiles;
        public int HeightInTiles;

        public BlockPack()
        {

        }

        public void Setup()
        {
            foreach (BlockCollection blockCollection in Collections)
            {
                blockCollection.Setup(WidthInTiles, HeightInTiles);
            }
        }
    }
}
