/*
 * Named group of block details; Setup passes the pack's tile grid size on to each detail so their
 * UVs can be computed.
 */
using System.Collections.Generic;

namespace JalleNor.PixCraft.BlockPack
{
    [System.Serializable]
    public class BlockCollection
    {
        public string Name;
        public List<BlockDetail> Details;

        public BlockCollection()
        {

        }

        public void Setup(int widthInTiles, int heightInTiles)
        {
            foreach(BlockDetail blockDetails in Details)
            {
                blockDetails.Setup(widthInTiles, heightInTiles);
            }
        }
    }
}
