/*
 * One block type with a thumbnail and per-face UVs; Setup copies any all-sides tile override onto
 * every UV and then turns tile indices into UV corners.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.BlockPack
{
    [System.Serializable]
    public class BlockDetail
    {
        public string Name;
        public Sprite Thumbnail;
        public List<BlockDetailUV> UVs;
        public int MaximumMoistureLevel = -1;
        /// <summary>
        /// When not -1, these replace each face's own tile index so one tile covers every face; X
        /// and Y are checked separately.
        /// </summary>
        public int AllSidesTileIndexX = -1;
        public int AllSidesTileIndexY = -1;

        public BlockDetail()
        {

        }

        public void Setup(int widthInTiles, int heightInTiles)
        {
            foreach(BlockDetailUV uv in UVs)
            {
                if(AllSidesTileIndexX != -1)
                {
                    uv.TileIndexX = AllSidesTileIndexX;
                }

                if (AllSidesTileIndexY != -1)
                {
                    uv.TileIndexY = AllSidesTileIndexY;
                }

                uv.ApplyTileIndex(widthInTiles, heightInTiles);
            }
        }
    }
}
