using System.Collections.Generic;
using System.IO;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Mapping
{
    /// <summary>
    /// Makes the map segments of chunks from their blocks and keeps them with the world, one file of
    /// block colours per chunk and map mode in the world's "maps" folder, so they survive a reload.
    /// The ground map shows the top ground block of each column, the terrain map also terrain items and water.
    /// </summary>
    public class MapController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it stays null until that runs, and the last instance to wake replaces
        /// any earlier one.
        /// </summary>
        public static MapController Current;

        /// <summary>
        /// The side length in pixels of every texture made by CreateTexture, whatever the chunk's
        /// block width.
        /// </summary>
        public int SegmentSize = 256;
        public Color TerrainItemColor = new Color(0.2f, 0.55f, 0.2f, 1f);
        public Color MinedMaterialColor = new Color(0.45f, 0.45f, 0.5f, 1f);
        public Color WaterColor = new Color(0.15f, 0.35f, 0.8f, 1f);

        /// <summary>
        /// Keyed by file path, so the ground and terrain segments of one chunk are separate
        /// entries.
        /// </summary>
        private Dictionary<string, Texture2D> _segments = new Dictionary<string, Texture2D>();

        private Dictionary<string, Texture2D> Segments { get { return _segments; } }

        /// <summary>
        /// The mapped segment of the chunk, or null if it was never mapped.
        /// </summary>
        public Texture2D GetMapSegment(ChunkKey chunkKey, bool ground)
        {
            string path = GetMapSegmentFileName(chunkKey, ground);
            Texture2D segment;
            // Disk is read only on a cache miss. An unmapped chunk caches nothing and returns
            // null, so its file is checked again on the next call.
            if (!Segments.TryGetValue(path, out segment) && File.Exists(path))
            {
                segment = CreateTexture(File.ReadAllBytes(path));
                Segments.Add(path, segment);
            }
            return segment;
        }

        /// <summary>
        /// True if the chunk's blocks are loaded and it has not been mapped in this mode yet.
        /// </summary>
        public bool CanGenerateMapSegment(ChunkKey chunkKey, bool ground)
        {
            Chunk chunk;
            return WorldController.Current.Chunks.TryGetValue(chunkKey.Key, out chunk) && chunk != null
                && !File.Exists(GetMapSegmentFileName(chunkKey, ground));
        }

        /// <summary>
        /// Maps the chunk from its blocks and saves the segment with the world; false if it can't be made.
        /// </summary>
        public bool GenerateMapSegment(ChunkKey chunkKey, bool ground)
        {
            if (!CanGenerateMapSegment(chunkKey, ground))
            {
                return false;
            }

            Chunk chunk = WorldController.Current.Chunks[chunkKey.Key];
            // Three bytes per block column, rows ordered by z. With a chunk 16 wide, column x=2,
            // z=1 starts at (1*16+2)*3 = 54.
            byte[] colors = new byte[Chunk.ChunkSizeX * Chunk.ChunkSizeZ * 3];
            for (int x = 0; x < Chunk.ChunkSizeX; x++)
            {
                for (int z = 0; z < Chunk.ChunkSizeZ; z++)
                {
                    Color color = GetColumnColor(chunk, x, z, ground);
                    int index = (z * Chunk.ChunkSizeX + x) * 3;
                    // Clamping keeps the byte cast within 0..255.
                    colors[index] = (byte)(Mathf.Clamp01(color.r) * 255);
                    colors[index + 1] = (byte)(Mathf.Clamp01(color.g) * 255);
                    colors[index + 2] = (byte)(Mathf.Clamp01(color.b) * 255);
                }
            }

            string path = GetMapSegmentFileName(chunkKey, ground);
            // Creates the "maps" folder on the first write and does nothing when it already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, colors);
            // Drops any cached texture so the next GetMapSegment reads the file just written.
            Segments.Remove(path);
            return true;
        }

        private Color GetColumnColor(Chunk chunk, int x, int z, bool ground)
        {
            // Scans from the top down. The first ground or mined block, or terrain item in terrain
            // mode, decides the column's colour.
            for (int y = Chunk.ChunkSizeY - 1; y >= 0; y--)
            {
                Block block = chunk.GetBlockAt(x, y, z);
                bool isGround = block.BlockType == BlockTypes.Ground || block.BlockType == BlockTypes.MinedMaterial;
                if (isGround || (!ground && block.BlockType == BlockTypes.TerrainItem))
                {
                    // Darkens lower blocks: the factor is 0.5 at y=0 and rises toward 1 near the
                    // top. With a chunk 128 high, y=64 gives 0.75.
                    Color color = GetBlockColor(block) * (0.5f + 0.5f * y / Chunk.ChunkSizeY);
                    // In terrain mode, blocks under the water level are blended 70% toward
                    // WaterColor.
                    if (!ground && y < WorldController.Current.WaterLevelYPos)
                    {
                        color = Color.Lerp(color, WaterColor, 0.7f);
                    }
                    return color;
                }
            }
            // A column with no matching block shows black on the ground map and water on the
            // terrain map.
            return ground ? Color.black : WaterColor;
        }

        private Color GetBlockColor(Block block)
        {
            if (block.BlockType == BlockTypes.TerrainItem)
            {
                return TerrainItemColor;
            }
            // MinedMaterial blocks, and ground keys at or above MiningMaterialKey, use the flat
            // mined colour.
            if (block.BlockType != BlockTypes.Ground || block.BlockKey >= Block.MiningMaterialKey)
            {
                return MinedMaterialColor;
            }

            // The colour of the middle of the block's top face in its pack's texture.
            BlockPackController packs = BlockPackController.Current;
            BlockDetailUV uv = packs.GetBlockByKey(block.BlockKey).UVs[(byte)CubeFaces.Top];
            Material material = packs.Packs[packs.GetPackIndexFromBlockKey(block.BlockKey)].MaterialLowGraphicsMode;
            Texture2D texture = material == null ? null : material.mainTexture as Texture2D;
            if (texture == null)
            {
                return Color.gray;
            }
            // The UVs are fractions of the texture, so their midpoint times the texture size gives
            // a pixel. The int cast truncates.
            return texture.GetPixel((int)((uv.TopLeft.x + uv.BottomRight.x) / 2f * texture.width), (int)((uv.TopLeft.y + uv.BottomRight.y) / 2f * texture.height));
        }

        private Texture2D CreateTexture(byte[] colors)
        {
            Color[] pixels = new Color[SegmentSize * SegmentSize];
            for (int i = 0; i < pixels.Length; i++)
            {
                // Nearest-block sampling. With SegmentSize 256 and a chunk 16 wide, pixel column
                // 100 reads block column 100*16/256 = 6.
                int x = (i % SegmentSize) * Chunk.ChunkSizeX / SegmentSize;
                int z = (i / SegmentSize) * Chunk.ChunkSizeZ / SegmentSize;
                int index = (z * Chunk.ChunkSizeX + x) * 3;
                pixels[i] = new Color(colors[index] / 255f, colors[index + 1] / 255f, colors[index + 2] / 255f, 1f);
            }

            Texture2D texture = new Texture2D(SegmentSize, SegmentSize);
            texture.SetPixels(pixels);
            // Apply uploads the pixels, and SetPixels alone does not change what is drawn.
            texture.Apply();
            return texture;
        }

        private string GetMapSegmentFileName(ChunkKey chunkKey, bool ground)
        {
            // Named by chunk X and Z only, so the chunk key's Y never affects the file, e.g.
            // "map_3_-2_ground.map".
            string file = string.Format("map_{0}_{1}_{2}.map", chunkKey.X, chunkKey.Z, ground ? "ground" : "terrain");
            return Path.Combine(NewWorldManager.WorldDataPath, "maps", file);
        }

        private void Awake()
        {
            Current = this;
        }
    }
}
