/*
 * One face's texture coordinates, defaulting to the whole 0..1 texture, which can be recomputed
 * from a tile position in a grid atlas.
 */
using UnityEngine;

namespace JalleNor.PixCraft.BlockPack
{
    [System.Serializable]
    public class BlockDetailUV
    {
        /// <summary>
        /// -1 leaves that axis of the corners untouched by ApplyTileIndex.
        /// </summary>
        public int TileIndexX = -1;
        public int TileIndexY = -1;
        public Vector2 TopLeft = new Vector2(0, 1);
        public Vector2 TopRight = new Vector2(1, 1);
        public Vector2 BottomLeft = new Vector2(0, 0);
        public Vector2 BottomRight = new Vector2(1, 0);

        public BlockDetailUV()
        {

        }

        public BlockDetailUV CreateCopy()
        {
            return new BlockDetailUV()
            {
                TileIndexX = this.TileIndexX,
                TileIndexY = this.TileIndexY,
                TopLeft = this.TopLeft,
                TopRight = this.TopRight,
                BottomLeft = this.BottomLeft,
                BottomRight = this.BottomRight
            };
        }

        /// <summary>
        /// Corners are rebuilt from the indices alone, so repeated calls give the same result. Each
        /// tile is inset by 2% of its size on every side; in a 16-wide grid, TileIndexX 3 gives
        /// tile 0.0625, left 0.18875, right 0.24875.
        /// </summary>
        public void ApplyTileIndex(int widthInTiles, int heightInTiles)
        {
            float paddingPercent = 0.02f;
            float paddingPercentMax = paddingPercent * 2;

            if(TileIndexX > -1)
            {
                 float tileSize = 1.0f / widthInTiles;

                float leftX = TileIndexX * tileSize + (tileSize * paddingPercent);
                float rightX = (leftX + tileSize) - (tileSize * paddingPercentMax);

                TopLeft.x = leftX;
                BottomLeft.x = leftX;

                TopRight.x = rightX;
                BottomRight.x = rightX;
            }

            if(TileIndexY > -1)
            {
                float tileSize = 1f / heightInTiles;

                // Row 0 is at the top because UV y grows upward: row 0 of a 16-high grid gives top
                // 0.99875 and bottom 0.93875.
                float topY = 1.0f - (TileIndexY * tileSize) - (tileSize * paddingPercent);
                float bottomY = (topY - tileSize) + (tileSize * paddingPercentMax);

                TopLeft.y = topY;
                TopRight.y = topY;

                BottomLeft.y = bottomY;
                BottomRight.y = bottomY;
            }
        }
    }
}
