using System;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;

namespace JalleNor.PixCraft.World.TerrainItems
{
    /// <summary>
    /// The extra blocks a terrain item fills, as offsets from the block it is placed on
    /// </summary>
    [Serializable]
    public class TerrainItemPattern
    {
        public List<TerrainItemPatternItem> Items = new List<TerrainItemPatternItem>();

        /// <summary>
        /// The largest x or z offset of any pattern item
        /// </summary>
        public int MaxDistanceFromOrigin
        {
            get
            {
                int max = 0;
                foreach (TerrainItemPatternItem item in Items)
                {
                    // Chebyshev distance on x and z only, ignoring y. Offsets (2, -3) give 3, and
                    // an empty pattern gives 0.
                    max = Math.Max(max, Math.Max(Math.Abs(item.XOffset), Math.Abs(item.ZOffset)));
                }
                return max;
            }
        }

        /// <summary>
        /// Applies each item's tile indices to its UVs, as BlockDetail.Setup does
        /// </summary>
        public void SetupUVs(int widthInTiles, int heightInTiles)
        {
            foreach (TerrainItemPatternItem item in Items)
            {
                foreach (BlockDetailUV uv in item.UVs)
                {
                    // -1 means no all-sides override, so the face keeps its own index.
                    if (item.AllSidesTileIndexX != -1)
                    {
                        uv.TileIndexX = item.AllSidesTileIndexX;
                    }

                    if (item.AllSidesTileIndexY != -1)
                    {
                        uv.TileIndexY = item.AllSidesTileIndexY;
                    }

                    // Applied after the overrides so the UVs use the final indices.
                    uv.ApplyTileIndex(widthInTiles, heightInTiles);
                }
            }
        }
    }
}
