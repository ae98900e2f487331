/*
 * Holds a grid of block cells as wide and deep as a chunk and a chosen number of rows high, filled
 * through AddBlock and AddTerrainItem and later stamped into a Chunk from a given starting Y.
 * Per-row merge options let the empty cells of a row leave the chunk untouched instead of clearing
 * it. GetFirstDifference compares the grid with a chunk's blocks and returns the first mismatching
 * pattern coordinate, which FixBlockDifference rewrites through the full chunk calls and an
 * optional mesh refresh. The grid also carries NPC and item descriptors and per-cell block data
 * that is created lazily and cached under a coordinate string.
 */
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.TypesOfBlocks;
using System.Collections.Generic;
using UnityEngine;


namespace JalleNor.PixCraft.World.Villages
{
    public class BlockPatternDescriptor
    {
        #region Enums

        /// <summary>
        /// Replace writes every cell of a row, so an empty cell removes whatever the chunk holds
        /// there; IgnoreIfEmpty skips the empty cells of that row; rows with no entry are treated
        /// like Replace.
        /// </summary>
        public enum MergeOptions
        {
            Replace,
            IgnoreIfEmpty
        }

        #endregion Enums
        #region Fields

        /// <summary>
        /// Indexed [x][y][z], with x below ChunkSizeX, y below Height and z below ChunkSizeZ; y is
        /// a pattern row, counted from the starting Y passed to the merge and compare methods.
        /// </summary>
        private Block[][][] _pattern;
        private int _height;
        /// <summary>
        /// Keyed by pattern row; the row is not range-checked when set.
        /// </summary>
        private Dictionary<int, MergeOptions> _patternMergeOptions = new Dictionary<int, MergeOptions>();
        private Dictionary<string, IBlockType> _blockData = new Dictionary<string, IBlockType>();
        private List<NPCDescriptor> _npcs = new List<NPCDescriptor>();
        private List<ItemDescriptor> _items = new List<ItemDescriptor>();

        /// <summary>
        /// Stays -1 when the constructor exits early.
        /// </summary>
        private int _id = -1;

        #endregion Fields
        #region Properties

        public Block[][][] Pattern { get { return _pattern; } set { _pattern = value; } }
        public int Height { get { return _height; } private set { _height = value; } }
        public Dictionary<int, MergeOptions> PatternMergeOptions { get { return _patternMergeOptions; } private set { _patternMergeOptions = value; } }
        private Dictionary<string, IBlockType> BlockData { get { return _blockData; } set { _blockData = value; } }
        public List<NPCDescriptor> NPCs { get { return _npcs; } private set { _npcs = value; } }
        public List<ItemDescriptor> Items { get { return _items; } private set { _items = value; } }

        public int Id { get { return _id; } private set { _id = value; } }

        #endregion Properties

        public BlockPatternDescriptor(int id, int height)
        {
            // With a zero or negative height the object keeps Id -1, Height 0 and a null Pattern;
            // the add, merge, compare and fix methods then do nothing, because every row fails
            // their Height checks.
            if (height <= 0) return;

            Id = id;
            Height = height;
            Pattern = new Block[Chunk.ChunkSizeX][][];
            for (int x = 0; x < Chunk.ChunkSizeX; x++)
            {
                Pattern[x] = new Block[height][];
                for (int y = 0; y < height; y++)
                {
                    Pattern[x][y] = new Block[Chunk.ChunkSizeZ];
                    for (int z = 0; z < Chunk.ChunkSizeZ; z++)
                    {
                        // Every cell starts empty, so anything not added later counts as empty for
                        // merging and comparing.
                        Pattern[x][y][z] = Block.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// A later call for the same row overwrites the earlier option.
        /// </summary>
        public void SetMergeOptions(int row, MergeOptions options)
        {
            if (!PatternMergeOptions.ContainsKey(row))
            {
                PatternMergeOptions.Add(row, MergeOptions.Replace);
            }

            PatternMergeOptions[row] = options;
        }

        /// <summary>
        /// Out-of-range coordinates are ignored; the name is resolved through the current block
        /// pack, and a result of -1 is logged and leaves the cell unchanged.
        /// </summary>
        public void AddBlock(string name, int x, int y, int z)
        {
            if (x < 0 || x >= Chunk.ChunkSizeX || y < 0 || y >= Height || z < 0 || z >= Chunk.ChunkSizeZ)
                return;

            int key = BlockPack.BlockPackController.Current.GetBlockKeyByName(name);
            if (key == -1)
            {
                Debug.LogErrorFormat("Failed to find block name: '{0}'", name);
                return;
            }

            AddBlock(key, x, y, z);
        }

        public void AddBlock(int key, int x, int y, int z)
        {
            if (x < 0 || x >= Chunk.ChunkSizeX || y < 0 || y >= Height || z < 0 || z >= Chunk.ChunkSizeZ)
                return;

            // Writes a ground cell with a full block shape and default rotation; the last add call
            // for a cell wins.
            Pattern[x][y][z].BlockType = BlockTypes.Ground;
            Pattern[x][y][z].BlockKey = key;
            Pattern[x][y][z].BlockShape = BlockShapes.Block;
            Pattern[x][y][z].RotationState = RotatedCubeFaceSelector.Default.State;
        }

        public void AddTerrainItem(TerrainItemTypes type, int x, int y, int z)
        {
            AddTerrainItem(type, x, y, z, RotatedCubeFaceSelector.Default);
        }

        public void AddTerrainItem(TerrainItemTypes type, int x, int y, int z, RotatedCubeFaceSelector rotation)
        {
            if (x < 0 || x >= Chunk.ChunkSizeX || y < 0 || y >= Height || z < 0 || z >= Chunk.ChunkSizeZ)
                return;

            // Terrain item cells carry Block.PatternKey instead of a block-pack key, and the item
            // type is what identifies them.
            Pattern[x][y][z].BlockType = BlockTypes.TerrainItem;
            Pattern[x][y][z].BlockKey = Block.PatternKey;
            Pattern[x][y][z].BlockShape = BlockShapes.Block;
            Pattern[x][y][z].RotationState = rotation.State;
            Pattern[x][y][z].TerrainItemType = type;
        }

        /// <summary>
        /// Pattern row 0 lands on chunk row startingY; stops when either the pattern or the chunk
        /// runs out, so a 5-row pattern started at ChunkSizeY - 2 writes only 2 rows; uses the
        /// quick chunk calls and triggers no mesh update itself.
        /// </summary>
        public void MergeWithChunk(Chunk chunk, int startingY)
        {
            if (startingY < 0)
                return;

            int patternRow = 0;
            for (int chunkRow = startingY; chunkRow < Chunk.ChunkSizeY; chunkRow++)
            {
                if (patternRow >= Height) break;
                for (int x = 0; x < Chunk.ChunkSizeX; x++)
                {
                    for (int z = 0; z < Chunk.ChunkSizeZ; z++)
                    {
                        if (PatternMergeOptions.ContainsKey(patternRow) && PatternMergeOptions[patternRow] == MergeOptions.IgnoreIfEmpty && Pattern[x][patternRow][z].IsBlockEmpty)
                            continue;

                        // Terrain items and ground blocks are added; any other cell type, such as
                        // an empty cell in a Replace row, removes the chunk block together with
                        // any plant or seed.
                        if(Pattern[x][patternRow][z].BlockType == BlockTypes.TerrainItem)
                        {
                            chunk.AddTerrainItemAt(
                                x, chunkRow, z, 
                                Pattern[x][patternRow][z].TerrainItemType, 
                                Pattern[x][patternRow][z].BlockShape, 
                                Pattern[x][patternRow][z].Rotation,
                                null, null, null, null, null, null, null, null, true, false);
                        }
                        else if (Pattern[x][patternRow][z].BlockType == BlockTypes.Ground)
                        {
                            chunk.AddNewBlockAtQuick(
                                x, chunkRow, z, 
                                Pattern[x][patternRow][z].BlockKey, 
                                Pattern[x][patternRow][z].BlockShape, 
                                Pattern[x][patternRow][z].Rotation);
                        }
                        else
                        {
                            chunk.RemoveNewBlockAtQuick(x, chunkRow, z, removePlantOrSeed: true);
                        }

                        // Each written cell updates its column's lowest and highest markers, with
                        // the row below and the written row.
                        chunk.SetLowestPos(x, chunkRow - 1, z);
                        chunk.SetHighestPos(x, chunkRow, z);
                    }
                }

                patternRow++;
            }
        }

        /// <summary>
        /// Rows are checked from 0 upward, so a mismatch in a lower row is reported first; the
        /// returned y is a pattern row, meant to be passed back to FixBlockDifference with the same
        /// starting Y.
        /// </summary>
        public Vector3? GetFirstDifference(Chunk chunk, int startingYPosInChunk)
        {
            for (int y = 0; y < Height; y++)
            {
                var firstDif = GetFirstDifference(chunk, startingYPosInChunk, y);
                if (firstDif != null)
                    return firstDif;
            }
            return null;
        }

        public Vector3? GetFirstDifference(Chunk chunk, int startingYPosInChunk, int rowToCheck)
        {
            int patternRow = rowToCheck;
            int chunkRow = startingYPosInChunk + rowToCheck;

            // Rows outside the pattern or the chunk are reported as matching.
            if (patternRow < 0 || patternRow >= Height || chunkRow < 0 || chunkRow >= Chunk.ChunkSizeY)
                return null;

            bool checkPattern = PatternMergeOptions.ContainsKey(patternRow) && PatternMergeOptions[patternRow] == MergeOptions.IgnoreIfEmpty;

            int sizeX = Chunk.ChunkSizeX;
            int sizeZ = Chunk.ChunkSizeZ;
            for (int x = 0; x < sizeX; x++)
            {
                for (int z = 0; z < sizeZ; z++)
                {
                    // In IgnoreIfEmpty rows an empty pattern cell accepts whatever the chunk
                    // holds.
                    if (checkPattern && _pattern[x][patternRow][z]._isBlockEmpty)
                        continue;

                    Block existingBlock = chunk.Blocks[x, chunkRow, z];
                    // A cell differs when the keys differ, or when the pattern cell is a terrain
                    // item of another type; a ground cell with key 3 matches a chunk block with
                    // key 3 whatever its item type.
                    if ((_pattern[x][patternRow][z]._type == BlockTypes.TerrainItem && _pattern[x][patternRow][z].TerrainItemType != existingBlock.TerrainItemType)
                        || _pattern[x][patternRow][z].BlockKey != existingBlock.BlockKey)
                    {
                        // x and z are already chunk coordinates, because the pattern spans the
                        // whole chunk width and depth.
                        return new Vector3(x, patternRow, z);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// positionToFix is in pattern coordinates, as returned by GetFirstDifference; with
        /// updateChunk false the mesh refresh is left to the caller.
        /// </summary>
        public void FixBlockDifference(Chunk chunk, int startingY, Vector3 positionToFix, bool updateChunk = true)
        {
            // The float coordinates are range-checked before they are truncated to indices.
            if (positionToFix.x < 0 || positionToFix.x >= Chunk.ChunkSizeX || positionToFix.y < 0 || positionToFix.y >= Height || positionToFix.z < 0 || positionToFix.z >= Chunk.ChunkSizeZ)
                return;

            // If the block is empty and it has a merge option set and that options is to ignore if the block is empty then return
            if (Pattern[(int)positionToFix.x][(int)positionToFix.y][(int)positionToFix.z].IsBlockEmpty && PatternMergeOptions.ContainsKey((int)positionToFix.y) && PatternMergeOptions[(int)positionToFix.y] == MergeOptions.IgnoreIfEmpty)
                return;

            // Example: pattern position (4, 2, 7) with startingY 60 becomes chunk position (4, 62,
            // 7), and it is rejected if that row reaches ChunkSizeY.
            var actualFixedPosition = positionToFix;
            actualFixedPosition.y += startingY;
            if (actualFixedPosition.y < 0 || actualFixedPosition.y >= Chunk.ChunkSizeY)
                return;

            var patternBlock = Pattern[(int)positionToFix.x][(int)positionToFix.y][(int)positionToFix.z];

            if(patternBlock.BlockType == BlockTypes.TerrainItem)
            {
                chunk.AddTerrainItemAt(
                    (int)actualFixedPosition.x,
                    (int)actualFixedPosition.y,
                    (int)actualFixedPosition.z,
                    patternBlock.TerrainItemType,
                    patternBlock.BlockShape,
                    patternBlock.Rotation,
                    null, null, null, null, null, null, null, null, true, true);
            }
            else if (patternBlock.BlockType == BlockTypes.Ground)
            {
                // Unlike MergeWithChunk, the non-quick add and remove calls are used here.
                chunk.AddNewBlockAt(
                    (int)actualFixedPosition.x,
                    (int)actualFixedPosition.y,
                    (int)actualFixedPosition.z,
                    patternBlock.BlockKey,
                    patternBlock.BlockShape,
                    patternBlock.Rotation, null, null, null, null, null, null, null, null);
            }
            else
            {
                chunk.RemoveNewBlockAt((int)actualFixedPosition.x, (int)actualFixedPosition.y, (int)actualFixedPosition.z, null, null, null, null, null, null, null, null);
            }

            if (updateChunk)
            {
                // Mesh data is cleaned before the world controller rebuilds the chunk around the
                // fixed position.
                chunk.CleanupMeshData();
                WorldController.Current.UpdateChunk(chunk, actualFixedPosition);
            }
        }

        /// <summary>
        /// On first use, or when the cached entry is null, the data is built by BlockTypeFactory
        /// from the cell's block type and terrain item type; the coordinates index Pattern
        /// directly, so they must lie inside the grid.
        /// </summary>
        public IBlockType GetBlockData(int x, int y, int z)
        {
            string dataKey = CreateBlockDataKey(x, y, z);
            if (!BlockData.ContainsKey(dataKey) || BlockData[dataKey] == null)
            {
                var pattern = Pattern[x][y][z];
                BlockData[dataKey] = BlockTypeFactory.CreateBlockType(pattern.BlockType, pattern.TerrainItemType);
            }
            return BlockData[dataKey];
        }

        /// <summary>
        /// Replaces the cached data for a cell; a null value makes GetBlockData build a new one.
        /// </summary>
        private void SetBlockData(int x, int y, int z, IBlockType data)
        {
            string dataKey = CreateBlockDataKey(x, y, z);
            BlockData[dataKey] = data;
        }

        /// <summary>
        /// Example: (1, 2, 3) gives "1:2:3"; the separator keeps (1, 12, 3) and (11, 2, 3) apart.
        /// </summary>
        private string CreateBlockDataKey(int x, int y, int z)
        {
            return $"{x}:{y}:{z}";
        }
    }

    /// <summary>
    /// Names an item and its pattern-relative position; Rotation is identity unless given.
    /// </summary>
    public struct ItemDescriptor
    {
        public Vector3 Position;
        public string ItemName;
        public Quaternion Rotation;

        public ItemDescriptor(Vector3 position, string itemName) : this(position, itemName, Quaternion.identity) { }

        public ItemDescriptor(Vector3 position, string itemName, Quaternion rotation)
        {
            Position = position;
            ItemName = itemName;
            Rotation = rotation;
        }
    }

    /// <summary>
    /// Describes an NPC by class and avatar at a pattern-relative position; Rotation is identity
    /// unless given.
    /// </summary>
    public struct NPCDescriptor
    {
        public Vector3 Position;
        public NPCs.NPCClassTypes ClassType;
        public NPCs.AvatarTypes AvatarType;
        public Quaternion Rotation;

        public NPCDescriptor(Vector3 position, NPCs.NPCClassTypes classType, NPCs.AvatarTypes avatarType) : this(position, classType, avatarType, Quaternion.identity) { }

        public NPCDescriptor(Vector3 position, NPCs.NPCClassTypes classType, NPCs.AvatarTypes avatarType, Quaternion rotation)
        {
            Position = position;
            ClassType = classType;
            AvatarType = avatarType;
            Rotation = rotation;
        }
    }
}
