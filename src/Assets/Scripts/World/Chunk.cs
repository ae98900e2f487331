/*
 * Holds one chunk's 16 x 128 x 16 block grid with its side data (per-block objects, light sources
 * and per-cell light slots, placed items, plants and seeds) and turns it into render and collision
 * geometry. Edits write Blocks, widen the per-column highest and lowest y bounds and set IsDirty,
 * and re-spread light around the cell when lighting is on. GenerateMeshStructure relights the
 * chunk and walks each column between its bounds into ChunkMeshData buffers. GenerateMesh then
 * copies those buffers into pooled GameObjects' meshes and MeshColliders. Work past a border is
 * handed to neighbour chunks passed in by the caller, with coordinates shifted into the
 * neighbour's frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.ObjectPooling;
using JalleNor.PixCraft.Util;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.Lighting;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.TypesOfBlocks;

using UnityEngine;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Owns the block array for one chunk key and everything derived from it: lighting values, mesh
    /// buffers and placed objects. An instance reaches its neighbour chunks only through references
    /// passed into its methods, or fetched by key from WorldController in GenerateMeshStructure.
    /// </summary>
    public class Chunk
    {
        /// <summary>
        /// Block grid indexed [x, y, z] in local coordinates, with x and z in 0..15 and y in
        /// 0..127. The array comes from BlockMemoryPoolerController's pool in the constructor and
        /// is handed back in DisableChunkMesh, so it may still hold a previous chunk's contents
        /// until the constructor resets it. Element fields are written in place, for example
        /// Blocks[x, y, z].BlockKey = key, and most reads and writes happen inside lock
        /// (BlockLock).
        /// </summary>
        public Block[,,] Blocks;

        #region Constants

        /// <summary>
        /// Width of the chunk along x. Every bounds check and every shift into a neighbour uses
        /// these sizes: local x -1 becomes 15 in the left chunk, and local x 16 becomes 0 in the
        /// right chunk.
        /// </summary>
        public static int ChunkSizeX
        {
            get { return 16; }
        }

        /// <summary>
        /// Height along y. No method here shifts y into another chunk, so a y outside 0..127 falls
        /// through to Block.Unknown, or is skipped by the lighting code.
        /// </summary>
        public static int ChunkSizeY
        {
            get { return 128; }
        }

        /// <summary>
        /// Depth along z. z - 1 belongs to the near neighbour and z + 1 to the far one, matching
        /// the keys built in the constructor.
        /// </summary>
        public static int ChunkSizeZ
        {
            get { return 16; }
        }

        #endregion Constants

        #region Fields
        /// <summary>
        /// Per-column highest y, indexed [x][z] and starting at 0, raised by SetHighestPos or
        /// SetHighestYPosForWholeChunk. Sunlight and RebuildMeshStructure start each column here
        /// and walk downwards, so a block written above this value without raising it is neither
        /// sunlit nor drawn by the full rebuild.
        /// </summary>
        private int[][] _highestColumnPositions;
        /// <summary>
        /// Per-column lowest y to visit, indexed [x][z]. The constructor sets it to ChunkSizeY, and
        /// it is only ever lowered, by SetLowestPos (which clamps y to 2) or by
        /// SetLowestYPosForWholeChunk. While it stays above the highest position the column loops
        /// run zero times: a highest of 0 and a lowest of 128 give no iterations.
        /// </summary>
        private int[][] _lowestColumnPositions;
        /// <summary>
        /// Lowest y ever passed to SetHighestPos. It starts at the chunk height of 128 and only
        /// decreases.
        /// </summary>
        private int _lowestSurfaceYPos = ChunkSizeY;
        /// <summary>
        /// Lowest y accepted by SetLowestPos after its clamp to 2, or passed to
        /// SetLowestYPosForWholeChunk. It starts at 128 and only decreases.
        /// </summary>
        private int _lowestYPos = ChunkSizeY;
        /// <summary>
        /// Grid coordinate of this chunk. Position returns Key.Id, and LocalPositionToWorldPosition
        /// scales it by the chunk sizes.
        /// </summary>
        private ChunkKey _key = ChunkKey.Empty;
        /// <summary>
        /// Within this class the biome only chooses the water mesh's object pool name in
        /// GenerateMesh.
        /// </summary>
        private BiomeTypes _biomeType = BiomeTypes.GrassLand;
        /// <summary>
        /// Keys of the eight horizontal neighbours, computed from Key in the constructor.
        /// GenerateMeshStructure uses the four edge keys to fetch neighbour chunks that the caller
        /// did not pass.
        /// </summary>
        private ChunkKey _leftKey = ChunkKey.Empty;
        private ChunkKey _rightKey = ChunkKey.Empty;
        private ChunkKey _nearKey = ChunkKey.Empty;
        private ChunkKey _farKey = ChunkKey.Empty;
        private ChunkKey _farLeftKey = ChunkKey.Empty;
        private ChunkKey _farRightKey = ChunkKey.Empty;
        private ChunkKey _nearLeftKey = ChunkKey.Empty;
        private ChunkKey _nearRightKey = ChunkKey.Empty;

        /// <summary>
        /// False while GenerateMeshStructure is filling the buffers and true once it finishes.
        /// GenerateMesh does nothing while it is false.
        /// </summary>
        private bool _isGenerated;
        /// <summary>
        /// Highest y passed to SetHighestPos or SetHighestYPosForWholeChunk; it starts at 0 and
        /// only increases.
        /// </summary>
        private int _highestYPos;
        /// <summary>
        /// Per-block objects created on demand, keyed by ChunkKey.GetPackedKey(x, y, z).
        /// GetBlockData builds a missing or null entry from the block's current BlockType, so
        /// writing null here is how the code forces a fresh object after a block changes type.
        /// </summary>
        private Dictionary<int, IBlockType> _blockData = new Dictionary<int, IBlockType>();
        /// <summary>
        /// Render buffers keyed by material name. GenerateMeshStructure adds an empty entry the
        /// first time it sees a name.
        /// </summary>
        private Dictionary<string, ChunkMeshData> _chunkMeshes = new Dictionary<string, ChunkMeshData>();
        /// <summary>
        /// Water quads, filled by RenderWaterBlock and uploaded in GenerateMesh to an object from
        /// the biome's water pool.
        /// </summary>
        private ChunkMeshData _waterMesh = new ChunkMeshData();
        /// <summary>
        /// Single buffer used by every terrain item category that AddBlockAsTerrainItemToMesh
        /// recognises, for both pattern cells and models.
        /// </summary>
        private ChunkMeshData _flowersMesh = new ChunkMeshData();
        /// <summary>
        /// Collision geometry for the camera collider. Faces are added here when
        /// addToCameraCollisionMesh is true.
        /// </summary>
        private ChunkCollisionMeshData _cameraCollision = new ChunkCollisionMeshData();
        /// <summary>
        /// Four collision buffers, one per x/z quadrant of the chunk as chosen by
        /// GetCollisionMeshIndexFromCoords. Each goes to the matching entry of the controller's
        /// RayCollider array.
        /// </summary>
        private ChunkCollisionMeshData[] _rayCollision = new ChunkCollisionMeshData[4];
        /// <summary>
        /// Local positions of light-emitting blocks. AddLightSource and SetAsLightSource keep the
        /// list free of duplicates, and access is guarded by LightSourcesLock.
        /// </summary>
        private List<Vector3> _lightSources = new List<Vector3>();
        /// <summary>
        /// Records which light sources reach each cell, keyed by packed local position. Each array
        /// has three LightBlockData slots, so at most three different sources contribute to one
        /// cell; ApplyLighting ignores a fourth.
        /// </summary>
        private Dictionary<int, LightBlockData[]> _blockLightLevels = new Dictionary<int, LightBlockData[]>();
        /// <summary>
        /// Set by block edits, item placement and lighting that touches this chunk, and cleared at
        /// the end of GenerateMeshStructure. Reads and writes go through IsDirtyLock.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Live placed items keyed by their local position. Only one item per position is accepted.
        /// </summary>
        private Dictionary<Vector3, IActivatableItem> _placedItems = new Dictionary<Vector3, IActivatableItem>();
        /// <summary>
        /// Item records waiting to be instantiated by LoadUnloadedItems, keyed by local position;
        /// the first record for a position wins.
        /// </summary>
        private Dictionary<Vector3, UnloadedItemData> _unloadedItems = new Dictionary<Vector3, UnloadedItemData>();
        /// <summary>
        /// Saving flag behind IsSaving. This class only stores it, under IsSavingLock.
        /// </summary>
        private bool _isSaving;
        private ChunkMeshController _controller;
        /// <summary>
        /// Positions holding plants. RemovePlantOrSeed checks this list to decide whether a cell's
        /// block data must be cleared.
        /// </summary>
        private List<Vector3> _plantLocations = new List<Vector3>();
        /// <summary>
        /// Seed instances planted at local positions; PlantSeed writes them and RemovePlantOrSeed
        /// removes them.
        /// </summary>
        private Dictionary<Vector3, Seed> _seedLocations = new Dictionary<Vector3, Seed>();

        /// <summary>
        /// One lock object per piece of shared state. A C# lock is re-entrant on the same thread,
        /// so methods that already hold BlockLock can call GetBlockData or RebuildLightSource,
        /// which take BlockLock again. Where both BlockLock and BlockDataLock are held in this
        /// class, BlockLock is taken first.
        /// </summary>
        private readonly object BlockLock = new object();
        private readonly object LightSourcesLock = new object();
        private readonly object IsDirtyLock = new object();
        private readonly object IsSavingLock = new object();
        private readonly object BlockDataLock = new object();
        /// <summary>
        /// Public, unlike most of the other locks. The IsGenerated getter takes it on read, and
        /// GenerateMeshStructure takes it around each write of IsGenerated.
        /// </summary>
        public readonly object IsGeneratedLocker = new object();
        /// <summary>
        /// Public lock for PlantLocations, taken by AddPlantAt and RemovePlantOrSeed.
        /// </summary>
        public readonly object PlantAndSeedLock = new object();

        #endregion Fields

        #region Enums

        /// <summary>
        /// Mode passed to UpdateMeshStructure: Build from the full walk in RebuildMeshStructure,
        /// Add from the single-block path in GenerateMeshStructure.
        /// </summary>
        private enum BlockBuildModes : byte
        {
            Add = 0,
            Remove,
            Build
        }

        #endregion Enums

        #region Properties

        /// <summary>
        /// The setter replaces the whole array. Any replacement must keep the
        /// [ChunkSizeX][ChunkSizeZ] shape that SetHighestPos and every column loop index into.
        /// </summary>
        public int[][] HighestColumnPositions
        {
            get { return _highestColumnPositions; }
            set { _highestColumnPositions = value; }
        }

        /// <summary>
        /// UpdateLowestYPosForNeighborChunks reads this directly on neighbour chunks to decide
        /// whether their border column needs to reach lower.
        /// </summary>
        public int[][] LowestColumnPositions
        {
            get { return _lowestColumnPositions; }
            set { _lowestColumnPositions = value; }
        }

        private Dictionary<int, IBlockType> BlockData
        {
            get { return _blockData; }
            set { _blockData = value; }
        }

        public Dictionary<string, ChunkMeshData> ChunkMeshes
        {
            get { return _chunkMeshes; }
            set { _chunkMeshes = value; }
        }

        public ChunkMeshData WaterMesh
        {
            get { return _waterMesh; }
            set { _waterMesh = value; }
        }

        public ChunkMeshData FlowersMesh
        {
            get { return _flowersMesh; }
            set { _flowersMesh = value; }
        }

        public ChunkCollisionMeshData CameraCollision
        {
            get { return _cameraCollision; }
            set { _cameraCollision = value; }
        }

        public ChunkCollisionMeshData[] RayCollision
        {
            get { return _rayCollision; }
            set { _rayCollision = value; }
        }

        public List<Vector3> LightSources
        {
            get { return _lightSources; }
            set { _lightSources = value; }
        }

        /// <summary>
        /// Private accessor for the per-cell light slots, used by ApplyLighting.
        /// </summary>
        private Dictionary<int, LightBlockData[]> BlockLightLevels
        {
            get { return _blockLightLevels; }
            set { _blockLightLevels = value; }
        }

        /// <summary>
        /// The getter locks IsGeneratedLocker and the private setter does not, so the writers in
        /// GenerateMeshStructure take that lock themselves.
        /// </summary>
        public bool IsGenerated
        {
            get { lock (IsGeneratedLocker) { return _isGenerated; } }
            private set { _isGenerated = value; }
        }

        public int LowestSurfaceYPos
        {
            get { return _lowestSurfaceYPos; }
        }

        public int LowestYPos
        {
            get { return _lowestYPos; }
        }

        public int HighestYPos
        {
            get { return _highestYPos; }
        }

        public ChunkKey Key
        {
            get { return _key; }
            private set { _key = value; }
        }

        public BiomeTypes BiomeType
        {
            get { return _biomeType; }
            private set { _biomeType = value; }
        }

        public ChunkKey LeftKey
        {
            get { return _leftKey; }
            private set { _leftKey = value; }
        }

        public ChunkKey RightKey
        {
            get { return _rightKey; }
            private set { _rightKey = value; }
        }

        public ChunkKey NearKey
        {
            get { return _nearKey; }
            private set { _nearKey = value; }
        }

        public ChunkKey FarKey
        {
            get { return _farKey; }
            private set { _farKey = value; }
        }

        public ChunkKey FarLeftKey
        {
            get { return _farLeftKey; }
            private set { _farLeftKey = value; }
        }

        public ChunkKey FarRightKey
        {
            get { return _farRightKey; }
            private set { _farRightKey = value; }
        }

        public ChunkKey NearLeftKey
        {
            get { return _nearLeftKey; }
            private set { _nearLeftKey = value; }
        }

        public ChunkKey NearRightKey
        {
            get { return _nearRightKey; }
            private set { _nearRightKey = value; }
        }

        /// <summary>
        /// Chunk grid coordinate from Key.Id. LocalPositionToWorldPosition multiplies each axis by
        /// the chunk size.
        /// </summary>
        public Vector3 Position
        {
            get { return Key.Id; }
        }

        /// <summary>
        /// World position of local (8, 0, 8), the middle of the chunk's base.
        /// </summary>
        public Vector3 CenterPosInWorldSpace
        {
            get { return this.LocalPositionToWorldPosition(new Vector3(ChunkSizeX / 2, 0, ChunkSizeZ / 2)); }
        }
        /// <summary>
        /// The setter is private, but other Chunk instances set it on their neighbours, for example
        /// left.IsDirty = true, which C# allows within the same class. Both accessors lock
        /// IsDirtyLock.
        /// </summary>
        public bool IsDirty
        {
            get { lock (IsDirtyLock) { return _isDirty; } }
            private set { lock (IsDirtyLock) { _isDirty = value; } }
        }

        public Dictionary<Vector3, IActivatableItem> PlacedItems
        {
            get { return _placedItems; }
            set { _placedItems = value; }
        }

        public Dictionary<Vector3, UnloadedItemData> UnloadedItems
        {
            get { return _unloadedItems; }
            set { _unloadedItems = value; }
        }

        public bool IsSaving
        {
            get { lock (IsSavingLock) { return _isSaving; } }
            set { lock (IsSavingLock) { _isSaving = value; } }
        }

        public ChunkMeshController Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        public List<Vector3> PlantLocations
        {
            get { return _plantLocations; }
            set { _plantLocations = value; }
        }

        public Dictionary<Vector3, Seed> SeedLocations
        {
            get { return _seedLocations; }
            set { _seedLocations = value; }
        }

        #endregion Properties

        #region CTOR

        /// <summary>
        /// Builds the neighbour keys from Key, allocates the four ray collision buffers, takes a
        /// block array from the pool and resets it, and sets up the column bounds so that no column
        /// is walked until blocks are added.
        /// </summary>
        public Chunk(ChunkKey key)
        {
            Key = key;
            // Left and right differ in X, near and far in Z (near is Z - 1), and the four
            // diagonals combine both; Y is copied unchanged.
            LeftKey = new ChunkKey(Key.X - 1, Key.Y, Key.Z);
            RightKey = new ChunkKey(Key.X + 1, Key.Y, Key.Z);
            NearKey = new ChunkKey(Key.X, Key.Y, Key.Z - 1);
            FarKey = new ChunkKey(Key.X, Key.Y, Key.Z + 1);
            FarLeftKey = new ChunkKey(Key.X - 1, Key.Y, Key.Z + 1);
            FarRightKey = new ChunkKey(Key.X + 1, Key.Y, Key.Z + 1);
            NearLeftKey = new ChunkKey(Key.X - 1, Key.Y, Key.Z - 1);
            NearRightKey = new ChunkKey(Key.X + 1, Key.Y, Key.Z - 1);

            // The array field starts with four null slots, and each needs its own buffer before
            // collision geometry can be appended.
            for(int index = 0; index < RayCollision.Length; index++)
            {
                RayCollision[index] = new ChunkCollisionMeshData();
            }

            lock(BlockLock)
            {
                // The pooled array can still hold another chunk's blocks, so all 16 * 128 * 16 =
                // 32768 cells are reset to Block.Empty below.
                Blocks = BlockMemoryPoolerController.Current.Pool.GetObject();

                int x = Chunk.ChunkSizeX;
                int y = Chunk.ChunkSizeY;
                int z = Chunk.ChunkSizeZ;
                for(int ix = 0; ix < x; ix++)
                {
                    for(int iy = 0; iy < y; iy++)
                    {
                        for(int iz = 0; iz < z; iz++)
                        {
                            Blocks[ix, iy, iz] = Block.Empty;
                        }
                    }
                }

                // Highest positions default to 0 in every column.
                HighestColumnPositions = new int[x][];

                for(int xI = 0; xI < x; xI++)
                {
                    HighestColumnPositions[xI] = new int[z];
                }

                // Lowest positions start at the chunk height, so the first SetLowestPos call on a
                // column with a y below 128 always lowers it.
                LowestColumnPositions = new int[x][];

                for(int xI = 0; xI < x; xI++)
                {
                    LowestColumnPositions[xI] = new int[z];

                    for(int zI = 0; zI < z; zI++)
                    {
                        LowestColumnPositions[xI][zI] = y;
                    }
                }
            }
        }

        #endregion CTOR

        #region Methods

        /// <summary>
        /// Only changes which water pool name GenerateMesh asks BiomeFactory for.
        /// </summary>
        public void SetBiomeType(BiomeTypes type)
        {
            this.BiomeType = type;
        }

        /// <summary>
        /// Uploads the buffers built by GenerateMeshStructure into Unity objects placed at world
        /// position (cx, cy, cz): each material mesh first, then water and flowers into objects
        /// from their pools, then the collider meshes. Nothing happens while IsGenerated is false,
        /// so a set of buffers still being filled is not uploaded.
        /// </summary>
        public void GenerateMesh(int cx, int cy, int cz)
        {
            if(IsGenerated)
            {
                foreach(var key in ChunkMeshes.Keys)
                {
                    // If any material mesh has no vertices the method returns here, before water,
                    // flowers and colliders are uploaded.
                    if(ChunkMeshes[key].Verts.Count <= 0)
                    {
                        return;
                    }

                    GenerateChunkMesh(cx, cy, cz, ChunkMeshes[key], "chunk");

                    // Medium graphics uses the pack's low-graphics material and every other level
                    // uses the high-graphics one. The pack index comes from the world's block
                    // descriptor.
                    var mat = GameController.Current.GraphicsLevel == Graphics.GraphicsLevels.Medium ? 
                            BlockPack.BlockPackController.Current.Packs[WorldController.Current.BlockDescriptor.DefaultWorldBlockPackIndex].MaterialLowGraphicsMode :
                            BlockPack.BlockPackController.Current.Packs[WorldController.Current.BlockDescriptor.DefaultWorldBlockPackIndex].MaterialHighGraphicsMode;

                    ChunkMeshes[key].Mesh.GetComponent<MeshRenderer>().material = mat;
                }

                // Water takes its object from the pool named by the current biome, so BiomeType
                // should be set before the first upload.
                GenerateChunkMesh(cx, cy, cz, WaterMesh, BiomeFactory.GetBiome(BiomeType).WaterMeshObjectPoolName);
                GenerateChunkMesh(cx, cy, cz, FlowersMesh, "chunkflower");
                // Collider meshes are attached to the ChunkMeshController on the first material
                // mesh in the dictionary's key order.
                GenerateColliderMeshes(cx, cy, cz, ChunkMeshes.Keys.ToList()[0]);
            }
        }

        /// <summary>
        /// Re-applies the material choice from GenerateMesh to every existing material mesh without
        /// rebuilding any geometry.
        /// </summary>
        public void UpdateGraphicsLevelMaterials()
        {
            foreach (var key in ChunkMeshes.Keys)
            {
                var mat = GameController.Current.GraphicsLevel == Graphics.GraphicsLevels.Medium ?
                            BlockPack.BlockPackController.Current.Packs[WorldController.Current.BlockDescriptor.DefaultWorldBlockPackIndex].MaterialLowGraphicsMode :
                            BlockPack.BlockPackController.Current.Packs[WorldController.Current.BlockDescriptor.DefaultWorldBlockPackIndex].MaterialHighGraphicsMode;

                ChunkMeshes[key].Mesh.GetComponent<MeshRenderer>().material = mat;
            }
        }

        /// <summary>
        /// Turns one in-range cell into a mined-material block. It writes the block fields, then
        /// replaces the cell's block data with a fresh BlockTypeMiningMaterial holding the
        /// material. Out-of-range coordinates and unknown material types leave the chunk unchanged.
        /// </summary>
        public void AddMiningMaterialBlockAt(int x, int y, int z, MiningMaterialTypes type)
        {
            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                MiningMaterial material = MiningController.Current.GetMiningMaterialByType(type);
                if(material == null)
                {
                    Debug.LogFormat("Failed to find MiningMaterialBlockTypes: '{0}'", type);
                    return;
                }

                // The chunk is marked dirty and the column's highest position raised before the
                // write, so the next full rebuild walks down from at least this y.
                IsDirty = true;
                SetHighestPos(x, y, z);

                lock(BlockLock)
                {
                    Blocks[x, y, z].BlockType = BlockTypes.MinedMaterial;
                    Blocks[x, y, z].BlockKey = Block.MiningMaterialKey;
                    Blocks[x, y, z].BlockShape = BlockShapes.Block;
                    Blocks[x, y, z].RotationState = RotatedCubeFaceSelector.Default.State;

                    lock (BlockDataLock)
                    {
                        // Clearing the entry makes the following GetBlockData build a new object
                        // from the MinedMaterial type just written, instead of returning whatever
                        // object the cell held before.
                        SetBlockData(x, y, z, null); //clear it out

                        BlockTypeMiningMaterial data = this.GetBlockData(x, y, z) as BlockTypeMiningMaterial;
                        if (data == null)
                        {
                            Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeMiningMaterial'", x, y, z);
                            return;
                        }

                        data.SetMaterial(material);
                        this.SetBlockData(x, y, z, data);
                    }
                }
            }
        }

        /// <summary>
        /// Asks MiningController whether the block counts as mining material; positions outside the
        /// chunk return false.
        /// </summary>
        public bool IsBlockMinedMaterial(int x, int y, int z)
        {
            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                lock (BlockLock)
                {
                    return MiningController.Current.DoesBlockCountAsMiningMaterial(Blocks[x, y, z]);
                }
            }

            return false;
        }

        /// <summary>
        /// Places a terrain item whose origin is at (x, y, z). Items with a pattern also write one
        /// TerrainItem block for each pattern entry at its offset, each with its own
        /// BlockTypeTerrainItem recording the entry index. A light-emitting item is then either lit
        /// at once across the eight neighbours or only registered, so that a later
        /// RebuildLightModel spreads its light.
        /// </summary>
        public void AddTerrainItemAt(int x, int y, int z, TerrainItemTypes type, BlockShapes shape, RotatedCubeFaceSelector rotation, 
            Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, 
            bool checkPatternChunkBounds = true, bool computeLight = true)
        {
            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                TerrainItem item = TerrainItemController.Current.GetTerrainItemByType(type);
                if (item.HasPattern)
                {
                    int radius = item.Pattern.MaxDistanceFromOrigin;
                    // With bounds checking on, a pattern origin closer to the x or z edge than the
                    // pattern's MaxDistanceFromOrigin is refused outright, so the pattern's
                    // horizontal offsets stay inside this chunk. For a radius of 3 only x and z in
                    // 3..12 are accepted: x = 2 fails x < 3, and x = 13 fails x >= 16 - 3.
                    if(checkPatternChunkBounds && (x < radius || x >= ChunkSizeX - radius || z < radius || z >= ChunkSizeZ - radius))
                    {
                        return;
                    }
                }

                IsDirty = true;
                lock (BlockLock)
                {
                    SetHighestPos(x, y, z);
                    Blocks[x, y, z].BlockType = BlockTypes.TerrainItem;
                    Blocks[x, y, z].BlockKey = Block.PatternKey;
                    Blocks[x, y, z].BlockShape = shape;
                    Blocks[x, y, z].RotationState = rotation.State;
                    // BlockType and TerrainItemType are both set before the block data is cleared,
                    // because GetBlockData reads them when it rebuilds the entry below.
                    Blocks[x, y, z].TerrainItemType = type;

                    lock (BlockDataLock)
                    {
                        // Clearing first makes GetBlockData create an object from the TerrainItem
                        // type just written. A cell that held another type would otherwise return
                        // its old object, and the cast below would fail.
                        SetBlockData(x, y, z, null); //clear it out

                        BlockTypeTerrainItem data = this.GetBlockData(x, y, z) as BlockTypeTerrainItem;
                        if(data == null)
                        {
                            Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", x, y, z);
                            return;
                        }

                        data.TerrainItem = item;
                        // -1 marks the origin cell. AddTerrainItemPatternToMesh returns early for
                        // a negative index, so for pattern items only the offset cells are drawn.
                        data.PatternItemIndex = -1;
                        this.SetBlockData(x, y, z, data);

                        if (item.HasPattern)
                        {
                            for (int index = 0; index < data.TerrainItem.Pattern.Items.Count; index++)
                            {
                                TerrainItemPatternItem patternItem = data.TerrainItem.Pattern.Items[index];
                                // Offsets are relative to the origin. Entries that land outside
                                // the chunk on any axis are skipped rather than written into a
                                // neighbour.
                                int newX = patternItem.XOffset + x;
                                int newY = patternItem.YOffset + y;
                                int newZ = patternItem.ZOffset + z;

                                if (newX < 0 || newX >= ChunkSizeX || newY < 0 || newY >= ChunkSizeY || newZ < 0 || newZ >= ChunkSizeZ)
                                {
                                    continue;
                                }

                                // Each pattern cell raises its own column's highest position, so
                                // tall patterns are reached by the top-down walks for mesh and
                                // sunlight.
                                SetHighestPos(newX, newY, newZ);
                                Blocks[newX, newY, newZ].BlockType = BlockTypes.TerrainItem;
                                Blocks[newX, newY, newZ].BlockKey = Block.PatternKey;
                                Blocks[newX, newY, newZ].BlockShape = shape;
                                Blocks[newX, newY, newZ].RotationState = rotation.State;
                                Blocks[newX, newY, newZ].TerrainItemType = type;

                                SetBlockData(newX, newY, newZ, null); //clear it out

                                BlockTypeTerrainItem patternData = this.GetBlockData(newX, newY, newZ) as BlockTypeTerrainItem;
                                if (patternData == null)
                                {
                                    Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypeTerrainItem'", newX, newY, newZ);
                                    continue;
                                }

                                patternData.TerrainItem = item;
                                // RenderBlock and AddTerrainItemPatternToMesh use this index to
                                // pick the cell's UVs from Pattern.Items.
                                patternData.PatternItemIndex = index;
                                this.SetBlockData(newX, newY, newZ, patternData);
                            }
                        }
                    }
                }

                // Only the origin cell is registered as a light source, whatever the size of the
                // pattern.
                if (item.IsLightEmitting)
                {
                    // With computeLight false the position is only recorded; its light is spread
                    // later when RebuildLightModel runs RebuildLightSources.
                    if(computeLight)
                    {
                        this.SetAsLightSource(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                    }
                    else
                    {
                        this.AddLightSource(x, y, z);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the plant by type and delegates. Out-of-range positions are ignored before the
        /// lookup.
        /// </summary>
        public void AddPlantAt(int x, int y, int z, PlantTypes plantType)
        {
            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                Plant plant = PlantController.Current.GetPlant(plantType);
                AddPlantAt(x, y, z, plant);
            }
        }

        /// <summary>
        /// Places a plant at its first growth stage. The block becomes a TerrainItem of the plant's
        /// first-level item type with Block shape, the position is added to PlantLocations once,
        /// and the cell gets a new BlockTypePlant carrying the item, the plant type and origin
        /// index -1.
        /// </summary>
        public void AddPlantAt(int x, int y, int z, Plant plant)
        {
            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                TerrainItem item = TerrainItemController.Current.GetTerrainItemByType(plant.FirstLevelTerrainItemType);

                IsDirty = true;
                lock (BlockLock)
                {
                    SetHighestPos(x, y, z);
                    Blocks[x, y, z].BlockType = BlockTypes.TerrainItem;
                    Blocks[x, y, z].BlockKey = Block.PatternKey;
                    Blocks[x, y, z].BlockShape = BlockShapes.Block;
                    // Plants are placed with BlockRotationStates.UpUp, the state the mesh builders
                    // treat as unrotated.
                    Blocks[x, y, z].RotationState = BlockRotationStates.UpUp;
                    Blocks[x, y, z].TerrainItemType = plant.FirstLevelTerrainItemType;

                    Vector3 pos = new Vector3(x, y, z);
                    lock (this.PlantAndSeedLock)
                    {
                        // Contains stops a second AddPlantAt at the same position from adding a
                        // duplicate entry.
                        if (!this.PlantLocations.Contains(pos))
                        {
                            this.PlantLocations.Add(pos);
                        }
                    }

                    lock (BlockDataLock)
                    {
                        // A new BlockTypePlant is stored directly instead of clearing the entry.
                        // GetBlockData then returns this plant object rather than one that
                        // BlockTypeFactory would build from the block type.
                        this.SetBlockData(x, y, z, new BlockTypePlant());

                        BlockTypePlant dataPlant = this.GetBlockData(x, y, z) as BlockTypePlant;
                        if (dataPlant == null)
                        {
                            Debug.LogErrorFormat("Block as {0} {1} {2} is not of type: 'BlockTypePlant'", x, y, z);
                            return;
                        }

                        dataPlant.TerrainItem = item;
                        dataPlant.PlantType = plant.Type;
                        dataPlant.PatternItemIndex = -1;
                        this.SetBlockData(x, y, z, dataPlant);
                    }
                }
            }
        }

        /// <summary>
        /// Stores a new seed made by Seed.CreateSeed from the argument, replacing any seed already
        /// at that position. The Add only creates the key; its value is overwritten on the next
        /// line.
        /// </summary>
        public void PlantSeed(Vector3 pos, Seed seed)
        {
            if(!this.SeedLocations.ContainsKey(pos))
            {
                this.SeedLocations.Add(pos, seed);
            }

            this.SeedLocations[pos] = Seed.CreateSeed(seed);
        }

        /// <summary>
        /// Writes a ground block with no bounds check, no lighting work and no neighbour updates,
        /// so coordinates must already be inside the chunk or the array access throws. Moisture
        /// starts at 0, and the maximum comes from the block pack entry for blockKey.
        /// </summary>
        public void AddNewBlockAtQuick(int x, int y, int z, int blockKey, BlockShapes shape, RotatedCubeFaceSelector rotation)
        {
            SetHighestPos(x, y, z);

            lock (BlockLock)
            {
                Blocks[x, y, z].BlockType = BlockTypes.Ground;
                Blocks[x, y, z].BlockKey = blockKey;
                Blocks[x, y, z].BlockShape = shape;
                Blocks[x, y, z].RotationState = rotation.State;
                Blocks[x, y, z].MaximumMoistureLevel = (byte)BlockPackController.Current.GetBlockByKey(blockKey).MaximumMoistureLevel;
                Blocks[x, y, z].MoistureLevel = 0;
            }

            IsDirty = true;
        }

        /// <summary>
        /// Places a ground block and, when lighting is enabled, keeps nearby light consistent
        /// around it. Out-of-range coordinates are ignored and no neighbour is touched.
        /// </summary>
        public void AddNewBlockAt(int x, int y, int z, int blockKey, BlockShapes shape, RotatedCubeFaceSelector rotation,
            Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight)
        {
            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                SetHighestPos(x, y, z);

                lock (BlockLock)
                {
                    // need to 
                    //1. remove surrounding light sources (they do not project any light into this block)
                    //2. rebuild light that goes around this block
                    //3. add new light source
                    //4. rebuild light for surrounding light sources
                    //5. rebuild light from sun light
                    if (WorldController.Current.LightingEnabled)
                    {
                        // Before the write, every light source in range is taken out while the old
                        // block is still in place, so the removal walks the same cells that the
                        // earlier application reached.
                        this.RebuildLightSourcesForBlockPosition(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight, true);
                    }

                    // Only the block fields below are replaced; block data, decals and light data
                    // already on the cell keep their values.
                    Blocks[x, y, z].BlockType = BlockTypes.Ground;
                    Blocks[x, y, z].BlockKey = blockKey;
                    Blocks[x, y, z].BlockShape = shape;
                    Blocks[x, y, z].RotationState = rotation.State;
                    Blocks[x, y, z].MaximumMoistureLevel = (byte)BlockPackController.Current.GetBlockByKey(blockKey).MaximumMoistureLevel;
                    Blocks[x, y, z].MoistureLevel = 0;

                    if (WorldController.Current.LightingEnabled)
                    {
                        // Re-applying after the write lets ApplyLighting stop at the new block if
                        // it is solid. Sunlight for the column is then recomputed from its highest
                        // position downwards.
                        this.RebuildLightSourcesForBlockPosition(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight, false);
                        this.RebuildLightFromSunLight(x, z);
                    }
                }
                IsDirty = true;
            }
        }

        /// <summary>
        /// Overrides the texture tile of one face of an existing block with the tile another block
        /// uses on that same face. The override is stored in the block's decal data and applied
        /// when UpdateMeshStructure copies the UV list. There is no bounds check on x, y, z.
        /// </summary>
        public void SetBlockDecal(int x, int y, int z, CubeFaces cubeFace, int currentBlockToBuildWithKey)
        {
            lock (BlockLock)
            {
                if(Blocks[x, y, z].BlockDecalData == null)
                {
                    Blocks[x, y, z].BlockDecalData = new BlockDecalData();
                }

                var blockToUseTileIndexFor = BlockPackController.Current.GetBlockByKey(currentBlockToBuildWithKey);
                if(!Blocks[x, y, z].BlockDecalData.FaceOverrideDetails.ContainsKey(cubeFace))
                {
                    Blocks[x, y, z].BlockDecalData.FaceOverrideDetails.Add(cubeFace, new BlockPack.BlockDetailUV());
                }

                // Only tile indexes are copied; the UV corners are recomputed from them at mesh
                // time by ApplyTileIndex.
                Blocks[x, y, z].BlockDecalData.FaceOverrideDetails[cubeFace].TileIndexX = blockToUseTileIndexFor.UVs[(byte)cubeFace].TileIndexX;
                Blocks[x, y, z].BlockDecalData.FaceOverrideDetails[cubeFace].TileIndexY = blockToUseTileIndexFor.UVs[(byte)cubeFace].TileIndexY;
            }

            IsDirty = true;
        }

        /// <summary>
        /// Casting truncates toward zero, so a component of -0.5 becomes 0.
        /// </summary>
        public void RemoveNewBlockAtQuick(Vector3 pos, bool removePlantOrSeed = true)
        {
            RemoveNewBlockAtQuick((int)pos.x, (int)pos.y, (int)pos.z, removePlantOrSeed);
        }

        /// <summary>
        /// Clears a block with no bounds check and no lighting work; only BlockType and BlockKey
        /// change, and shape and light data stay. The nine SetLowestPos calls lower the 3 x 3
        /// columns one row below, so the next rebuild walks down far enough to draw exposed faces.
        /// For a removal at (0, 10, 0), columns with x or z of -1 are skipped, and columns (0,0),
        /// (1,0), (0,1) and (1,1) are lowered to 9.
        /// </summary>
        public void RemoveNewBlockAtQuick(int x, int y, int z, bool removePlantOrSeed = true)
        {
            // set lowest positions on both our chunk and idealy the chunk below us
            SetLowestPos(x, y - 1, z);
            SetLowestPos(x + 1, y - 1, z);
            SetLowestPos(x - 1, y - 1, z);
            SetLowestPos(x, y - 1, z + 1);
            SetLowestPos(x, y - 1, z - 1);
            SetLowestPos(x - 1, y - 1, z - 1);
            SetLowestPos(x + 1, y - 1, z - 1);
            SetLowestPos(x - 1, y - 1, z + 1);
            SetLowestPos(x + 1, y - 1, z + 1);

            lock (BlockLock)
            {
                Blocks[x, y, z].BlockType = BlockTypes.Empty;
                Blocks[x, y, z].BlockKey = Block.EmptyKey;
            }

            IsDirty = true;

            // Plant and seed records are dropped unless the caller asks to keep them.
            if(removePlantOrSeed)
            {
                this.RemovePlantOrSeed(x, y, z);
            }
        }

        /// <summary>
        /// Bounded variant of the quick removal. Inside the chunk it lowers this column and its
        /// four edge neighbours by one row, clears the block and extends the border columns of
        /// adjacent chunks. Outside the chunk, when removeFromOtherChunks is true, it forwards the
        /// removal to the neighbour that owns the position.
        /// </summary>
        public void RemoveNewBlockAtQuickWithBounds(int x, int y, int z, 
            Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight,
            bool removeFromOtherChunks = true)
        {
            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                // set lowest positions on both our chunk and idealy the chunk below us
                SetLowestPos(x, y - 1, z);
                SetLowestPos(x + 1, y - 1, z);
                SetLowestPos(x - 1, y - 1, z);
                SetLowestPos(x, y - 1, z + 1);
                SetLowestPos(x, y - 1, z - 1);
                
                lock (BlockLock)
                {
                    Blocks[x, y, z].BlockType = BlockTypes.Empty;
                    Blocks[x, y, z].BlockKey = Block.EmptyKey;
                }

                // Neighbour chunks touching this border cell get their matching border column
                // lowered to y and are marked dirty.
                this.MarkNeighborChunksAsDirty(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                IsDirty = true;
                this.RemovePlantOrSeed(x, y, z);
            }
            else if(removeFromOtherChunks)
            {
                // The out-of-range position is shifted into the owning neighbour's frame and
                // removed there with the unbounded quick removal.
                this.RemoveBlockForOuterChunkQuick(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
            }
        }

        /// <summary>
        /// Removes a block and keeps light consistent. Returns true when the removed cell was a
        /// registered light source, or when a removal forwarded to a neighbour returned true.
        /// Out-of-range positions are ignored unless removeFromOtherChunks is set; it defaults to
        /// false here, unlike in RemoveNewBlockAtQuickWithBounds.
        /// </summary>
        public bool RemoveNewBlockAt(int x, int y, int z,
            Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight,
            bool removeFromOtherChunks = false)
        {
            bool needsRebuild = false;

            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                lock (BlockLock)
                {
                    // set lowest positions on both our chunk and idealy the chunk below us
                    SetLowestPos(x, y - 1, z);
                    SetLowestPos(x + 1, y - 1, z);
                    SetLowestPos(x - 1, y - 1, z);
                    SetLowestPos(x, y - 1, z + 1);
                    SetLowestPos(x, y - 1, z - 1);

                    // need to
                    // 1. remove surrounding light sources (they do not project any light into this block)
                    // 2. rebuild light that goes around this block
                    // 3. add new light source
                    // 4. rebuild light for surrounding light sources
                    // 5. rebuild light from sun light
                    if (WorldController.Current.LightingEnabled)
                    {
                        // If the cell was a light source, its light is taken back out wherever it
                        // reached and the position is dropped from LightSources. The other sources
                        // in range are then taken out while the old block still blocks them.
                        needsRebuild = RemoveAsLightSource(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                        this.RebuildLightSourcesForBlockPosition(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight, true);
                    }

                    // Only BlockType and BlockKey are cleared; the block's other fields keep their
                    // old values.
                    Blocks[x, y, z].BlockType = BlockTypes.Empty;
                    Blocks[x, y, z].BlockKey = Block.EmptyKey;

                    if (WorldController.Current.LightingEnabled)
                    {
                        // Re-applied lights can now pass through the emptied cell, and the
                        // column's sunlight is recomputed from the top.
                        this.RebuildLightSourcesForBlockPosition(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight, false);
                        this.RebuildLightFromSunLight(x, z);
                    }
                }

                // A removal on a border can expose faces in the adjacent chunks, so their border
                // columns are extended down to y when they do not already reach it.
                this.UpdateLowestYPosForNeighborChunks(x, y, z, left, right, near, far);
                IsDirty = true;
                this.RemovePlantOrSeed(x, y, z);
            }
            else if (removeFromOtherChunks)
            {
                needsRebuild = this.RemoveBlockForOuterChunk(x, y, z, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
            }

            return needsRebuild;
        }

        /// <summary>
        /// Forgets any plant or seed at the cell and nulls its block data, so the next GetBlockData
        /// rebuilds the object from the block's current type.
        /// </summary>
        private void RemovePlantOrSeed(int x, int y, int z)
        {
            Vector3 pos = new Vector3(x, y, z);
            lock (this.PlantAndSeedLock)
            {
                if (this.PlantLocations.Contains(pos))
                {
                    this.PlantLocations.Remove(pos);
                    this.SetBlockData(pos, null);
                }

                if (this.SeedLocations.ContainsKey(pos))
                {
                    this.SeedLocations.Remove(pos);
                    this.SetBlockData(pos, null);
                }
            }
        }

        /// <summary>
        /// Fills the CPU-side buffers for one material. With an empty buffer it walks the whole
        /// chunk; otherwise it appends the faces of the single block at blockAffectedX/Y/Z to the
        /// existing lists. Lighting is rebuilt first, so the vertex colours read current light
        /// values.
        /// </summary>
        public void GenerateMeshStructure(string materialName,
            int blockAffectedX = -1, int blockAffectedY = -1, int blockAffectedZ = -1,
            bool isAddBlock = true, Chunk leftChunk = null, Chunk rightChunk = null,
            Chunk nearChunk = null, Chunk farChunk = null)
        {
            //dont regenerate the mesh until it's had a chance to read the changed block data completly
            lock (IsGeneratedLocker)
            {
                IsGenerated = false;
            }

            // The entry is created on first use, and its empty vertex list then selects the full
            // rebuild below.
            if (!ChunkMeshes.ContainsKey(materialName))
            {
                ChunkMeshes.Add(materialName, new ChunkMeshData());
            }

            // Neighbours the caller did not pass are fetched from WorldController by key, and
            // whatever comes back is passed on to lighting and face culling.
            if(leftChunk == null)
            {
                leftChunk = WorldController.Current.GetChunkSafe(LeftKey);
            }

            if (rightChunk == null)
            {
                rightChunk = WorldController.Current.GetChunkSafe(RightKey);
            }

            if (nearChunk == null)
            {
                nearChunk = WorldController.Current.GetChunkSafe(NearKey);
            }

            if (farChunk == null)
            {
                farChunk = WorldController.Current.GetChunkSafe(FarKey);
            }

            // Diagonal chunks are passed as null, so light that this call would spread into them
            // is dropped.
            RebuildLightModel(leftChunk, rightChunk, nearChunk, farChunk, null, null, null, null);

            // if chunk grass mesh is empty do a full rebuild 
            if (ChunkMeshes[materialName].Verts.Count <= 0)
            {
                // A full rebuild walks every column from its highest to its lowest position.
                RebuildMeshStructure(ChunkMeshes[materialName], leftChunk, rightChunk, nearChunk, farChunk);
            }
            else
            {
                // A non-empty buffer takes the single-block path, which appends to the lists
                // already built.
                UpdateMeshStructure(ChunkMeshes[materialName], blockAffectedX, blockAffectedY, 
                    blockAffectedZ, BlockBuildModes.Add, leftChunk, rightChunk, nearChunk, farChunk);
            }

            //generate its mesh
            lock (IsGeneratedLocker)
            {
                IsGenerated = true;
            }

            IsDirty = false;
        }

        /// <summary>
        /// Releases what the chunk holds in Unity and in pools. Mesh objects are deactivated and
        /// returned to their object pools, every buffer is reset, and the block array is handed
        /// back to BlockMemoryPoolerController.
        /// </summary>
        public void DisableChunkMesh()
        {
            foreach (ChunkMeshData mesh in ChunkMeshes.Values)
            {
                if (mesh.Mesh != null)
                {
                    mesh.Mesh.SetActive(false);
                    // Material meshes are returned under the 'chunk' pool name, the same name
                    // GenerateMesh passes to GenerateChunkMesh when it takes them.
                    ObjectPoolerController.Current.RemoveFromPoolForType("chunk", mesh.Mesh); // move it back to our collection of GameObjects
                    mesh.Mesh = null;
                }
            }

            if (WaterMesh.Mesh != null)
            {
                WaterMesh.Mesh.SetActive(false);
                ObjectPoolerController.Current.RemoveFromPoolForType("chunkwater", WaterMesh.Mesh); // move it back to our collection of GameObjects
                WaterMesh.Mesh = null;
            }

            if (FlowersMesh.Mesh != null)
            {
                FlowersMesh.Mesh.SetActive(false);
                ObjectPoolerController.Current.RemoveFromPoolForType("chunkflower", FlowersMesh.Mesh); // move it back to our collection of GameObjects
                FlowersMesh.Mesh = null;
            }

            CleanupMeshData();

            lock(BlockLock)
            {
                BlockMemoryPoolerController.Current.Pool.RemoveFromPool(Blocks); // move it back to our collection of GameObjects
            }
        }

        /// <summary>
        /// Calls Cleanup on every buffer this chunk fills, including the camera buffer and all four
        /// ray buffers, without touching the GameObjects.
        /// </summary>
        public void CleanupMeshData()
        {
            foreach (ChunkMeshData mesh in ChunkMeshes.Values)
            {
                mesh.Cleanup();
            }

            WaterMesh.Cleanup();
            FlowersMesh.Cleanup();
            CameraCollision.Cleanup();

            foreach (ChunkCollisionMeshData data in RayCollision)
            {
                data.Cleanup();
            }
        }

        public void AddLightSource(int x, int y, int z)
        {
            AddLightSource(new Vector3(x, y, z));
        }

        /// <summary>
        /// Registers a light source position without spreading its light; a duplicate is ignored.
        /// </summary>
        public void AddLightSource(Vector3 key)
        {
            lock(LightSourcesLock)
            {
                if (!LightSources.Contains(key))
                {
                    LightSources.Add(key);
                }
            }
        }

        public bool IsLightSource(int x, int y, int z)
        {
            return IsLightSource(new Vector3(x, y, z));
        }

        /// <summary>
        /// Membership test on LightSources, taken under LightSourcesLock.
        /// </summary>
        public bool IsLightSource(Vector3 key)
        {
            bool value = false;
            lock (LightSourcesLock)
            {
                value = LightSources.Contains(key);
            }

            return value;
        }

        /// <summary>
        /// Make note of the light source locations in this chunk - this disables per vertex lighting for them as we'll have the dynamic light source sitting there
        /// 
        /// also rebuild the light from that position
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void SetAsLightSource(int x, int y, int z, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight)
        {
            SetAsLightSource(new Vector3(x, y, z), left, right, near, far, farLeft, farRight, nearLeft, nearRight);
        }

        /// <summary>
        /// Make note of the light source locations in this chunk - this disables per vertex lighting for them as we'll have the dynamic light source sitting there
        /// 
        /// also rebuild the light from that position
        /// </summary>
        /// <param name="key"></param>
        public void SetAsLightSource(Vector3 key, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight)
        {
            // the block lock first, as adding and removing blocks take it before the light sources lock
            lock (BlockLock)
            {
                // RebuildLightSource runs even when the position was already listed, so a repeated
                // call spreads the light again. ApplyLighting reuses this light's existing slot in
                // each cell, so those cells are rewritten rather than given a second share.
                lock(LightSourcesLock)
                {
                    if (!LightSources.Contains(key))
                    {
                        LightSources.Add(key);
                    }

                    // update this chunk and possibly the chunks affected by its light
                    RebuildLightSource(key, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
                }
            }
        }

        /// <summary>
        /// Rebuild the light of every light source in this chunk that is within range of the block position
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public void RebuildLightSourcesForBlockPosition(int x, int y, int z, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, bool remove)
        {
            // With lighting off, light sources are left as they are.
            if (!WorldController.Current.LightingEnabled)
                return;

            lock (LightSourcesLock)
            {
                Vector3 block = new Vector3(x, y, z);

                for (int index = 0; index < LightSources.Count; index++)
                {
                    Vector3 lightPos = LightSources[index];
                    // Euclidean distance in local coordinates, compared with the world's
                    // LightDistance. With LightDistance 5, a light at (3, 10, 3) and a block at
                    // (6, 10, 7) are exactly 5 apart, so that light is rebuilt. Only this chunk's
                    // own light sources are checked.
                    float dist = (block - lightPos).magnitude;

                    // if this light source is within range of the block position passed rebuild the lights around it
                    if (dist <= WorldController.Current.LightDistance)
                    {
                        RebuildLightSource(lightPos, left, right, near, far, farLeft, farRight, nearLeft, nearRight, remove);
                    }
                }
            }
        }

        /// <summary>
        /// Make note of the light source locations in this chunk - this disables per vertex lighting for them as well as any affected by our light source
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public bool RemoveAsLightSource(int x, int y, int z, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight)
        {
            return RemoveAsLightSource(new Vector3(x, y, z), left, right, near, far, farLeft, farRight, nearLeft, nearRight);
        }

        /// <summary>
        /// Make note of the light source locations in this chunk - this disables per vertex lighting for them as well as any affected by our light source
        /// </summary>
        /// <param name="key"></param>
        public bool RemoveAsLightSource(Vector3 key, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight)
        {
            bool result = false;
            lock (LightSourcesLock)
            {
                // The removal pass runs only for a listed position, and the result is true only in
                // that case.
                if (LightSources.Contains(key))
                {
                    result = true;
                    //remove from all affected chunks
                    RebuildLightSource(key, left, right, near, far, farLeft, farRight, nearLeft, nearRight, true);

                    LightSources.Remove(key);
                }
            }

            return result;
        }

        public IBlockType GetBlockData(Vector3 pos)
        {
            return GetBlockData(ChunkKey.GetPackedKey(pos));
        }

        public IBlockType GetBlockData(int x, int y, int z)
        {
            return GetBlockData(ChunkKey.GetPackedKey(x, y, z));
        }

        /// <summary>
        /// Returns the block's side object, creating it on first use or after it was nulled. The
        /// packed key is unpacked to x, y, z, and BlockTypeFactory builds the object from that
        /// block's BlockType and TerrainItemType.
        /// </summary>
        public IBlockType GetBlockData(int key)
        {
            lock (BlockLock)
            {
                lock (BlockDataLock)
                {
                    // A key that holds null is treated like a missing key, which is what callers
                    // of SetBlockData(..., null) rely on.
                    if(!BlockData.ContainsKey(key) || BlockData[key] == null)
                    {
                        int x = 0, y = 0, z = 0;
                        ChunkKey.UnpackKey(key, ref x, ref y, ref z);

                        Block block = GetBlockAtLocalPosition(x, y, z);
                        // Whatever the factory returns is stored and returned. If it returns null,
                        // the next call tries again.
                        IBlockType data = BlockTypeFactory.CreateBlockType(block.BlockType, block.TerrainItemType);

                        if (BlockData.ContainsKey(key))
                        {
                            BlockData[key] = data;
                        }
                        else
                        {
                            BlockData.Add(key, data);
                        }
                    }
                    return BlockData[key];
                }
            }
        }

        public void SetBlockData(Vector3 pos, IBlockType data)
        {
            SetBlockData((int)pos.x, (int)pos.y, (int)pos.z, data);
        }

        /// <summary>
        /// Stores or replaces the entry for the packed position; passing null makes the next
        /// GetBlockData rebuild it. Only BlockDataLock is taken here, not BlockLock.
        /// </summary>
        public void SetBlockData(int x, int y, int z, IBlockType data)
        {
            int key = ChunkKey.GetPackedKey(x, y, z);
            lock (BlockDataLock)
            {
                BlockData[key] = data;
            }
        }

        /// <summary>
        /// Tell us to rebuild our light
        /// </summary>
        public void RebuildLightModel(Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, bool removeLightSourcesFirst = false)
        {
            // Recomputes sunlight for every column, then spreads every registered light source
            // again. With removeLightSourcesFirst, the old contributions are taken out before they
            // are added back.
            if (!WorldController.Current.LightingEnabled)
                return;

            // rebuild our light from sunlight then rebuild all our light source info
            // we dont need to get neighboring chunk light source info it will be handled by built chunks event SetAsLightSource(key)
            RebuildLightFromSunLight();
            RebuildLightSources(left, right, near, far, farLeft, farRight, nearLeft, nearRight, removeLightSourcesFirst);
        }

        public void MarkAsDirty()
        {
            IsDirty = true;
        }

        /// <summary>
        /// Converts a local block position to world space. X and z are shifted back by half the
        /// visible range of chunks, and y is shifted down by ChunkYPos. With VisibleRange 8, chunk
        /// x 3 and local x 5, world x is 3 * 16 - 16 * 8 / 2 + 5 = -11.
        /// </summary>
        public Vector3 LocalPositionToWorldPosition(Vector3 localPos)
        {
            return new Vector3(
                (Position.x * ChunkSizeX) - (ChunkSizeX * WorldController.Current.VisibleRange / 2) + localPos.x,
                (Position.y * ChunkSizeY) - (int)WorldController.Current.ChunkYPos + localPos.y,
                (Position.z * ChunkSizeZ) - (ChunkSizeZ * WorldController.Current.VisibleRange / 2) + localPos.z
            );
        }

        public Block GetBlockAt(Vector3 point)
        {
            return GetBlockAt((int)point.x, (int)point.y, (int)point.z);
        }

        /// <summary>
        /// Reads the block at a local position under BlockLock with no bounds check; the Vector3
        /// overload above truncates the point first.
        /// </summary>
        public Block GetBlockAt(int x, int y, int z)
        {
            lock (BlockLock)
            {
                return Blocks[x, y, z];
            }
        }

        /// <summary>
        /// Places an activatable item at a local position. The prefab is instantiated in world
        /// space with its own rotation, linked to this chunk, given any saved data, recorded in
        /// PlacedItems and then told it was placed. A second item at an occupied position is
        /// ignored before anything is instantiated.
        /// </summary>
        public void AddActivatableObjectAt(Item item, Vector3 localPos, double[] data = null)
        {
            if (PlacedItems.ContainsKey(localPos))
            {
                return;
            }

            // The world position is computed once and used for both Instantiate and OnPlace.
            Vector3 worldPos = LocalPositionToWorldPosition(localPos);


            GameObject go = GameObject.Instantiate(item.Prefab, worldPos, item.Prefab.transform.rotation);
            // The activatable wrapper is looked up from the new object's ItemController. If none
            // is found the error is logged and the item is not recorded.
            IActivatableItem activatable = ItemsController.Current.GetActivatableObject(go.GetComponent<ItemController>());

            if(activatable == null)
            {
                Debug.LogErrorFormat("Failed to get activatable object for item: '{0}' placed at: '{1}' in chunk: '{2}'.",
                    item.Name, localPos, this.Key.Id);
                return;
            }

            activatable.Name = item.Name;
            activatable.ParentChunkKey = Key;
            activatable.PositionInChunk = localPos;

            if (data != null)
            {
                // Saved data from an unloaded item is applied before OnPlace runs.
                activatable.SetLoadedData(data);
            }

            // The item is recorded before OnPlace, so it is already in PlacedItems when its
            // placement code runs.
            PlacedItems.Add(localPos, activatable);
            activatable.OnPlace(worldPos);

            IsDirty = true;
        }

        /// <summary>
        /// Unregisters by the item's own PositionInChunk, not by worldPos, and calls OnRecall with
        /// the given world position. An item not registered here is left alone.
        /// </summary>
        public void RemoveActivatableObjectAt(IActivatableItem item, Vector3 worldPos)
        {
            if (!PlacedItems.ContainsKey(item.PositionInChunk))
            {
                return;
            }

            PlacedItems.Remove(item.PositionInChunk);
            item.OnRecall(worldPos);
        }

        /// <summary>
        /// Resolves the activatable for a scene controller, unregisters it at the controller's
        /// current world position, then destroys the GameObject.
        /// </summary>
        public void RemoveActivatableObjectAt(ItemController item)
        {
            IActivatableItem activatable = ItemsController.Current.GetActivatableObject(item);
            if (activatable == null)
            {
                Debug.LogErrorFormat("Failed to get activatable object for item type: '{0}' in chunk: '{1}'.",
                    item.Type, this.Key.Id);
                return;
            }

            this.RemoveActivatableObjectAt(activatable, item.gameObject.transform.position);

            if (item != null && item.gameObject != null)
            {
                GameObject.Destroy(item.gameObject);
            }
        }

        public void AddUnloadedItem(Vector3 pos, UnloadedItemData data)
        {
            if (UnloadedItems.ContainsKey(pos))
            {
                return;
            }

            UnloadedItems.Add(pos, data);
        }

        /// <summary>
        /// Instantiates every pending item through AddActivatableObjectAt, then empties the pending
        /// set. Items whose name no longer resolves are logged and are also dropped by the Clear.
        /// </summary>
        public void LoadUnloadedItems()
        {
            foreach (KeyValuePair<Vector3, UnloadedItemData> kvp in UnloadedItems)
            {
                var item = ItemsController.Current.GetItem(kvp.Value.Name);

                if (item == null)
                {
                    Debug.LogErrorFormat("Failed to find item: '{0}'.", kvp.Value);
                    continue;
                }

                // The pending key is the local position, so each item is placed where it was
                // recorded.
                AddActivatableObjectAt(item, kvp.Key, kvp.Value.Data);
            }

            //we are loaded so get rid of these
            UnloadedItems.Clear();
        }

        /// <summary>
        /// Raises the chunk's and the column's highest position to y and lowers LowestSurfaceYPos.
        /// x and z are not range-checked, so callers must pass local coordinates.
        /// </summary>
        public void SetHighestPos(int x, int y, int z)
        {
            if (y > HighestYPos)
            {
                _highestYPos = y;
            }

            if (y > HighestColumnPositions[x][z])
            {
                HighestColumnPositions[x][z] = y;
            }

            if (y < LowestSurfaceYPos)
            {
                _lowestSurfaceYPos = y;
            }
        }

        /// <summary>
        /// Lowers the chunk's and the column's lowest position to y. Columns outside the chunk are
        /// ignored rather than forwarded, and a y below 2 is raised to 2, so removing a block at y
        /// = 1 lowers the column to 2, not 0.
        /// </summary>
        public void SetLowestPos(int x, int y, int z)
        {
            //dont track positions outside of our faces - any other face would need to be activated then
            if (x < 0 || x > ChunkSizeX - 1 || z < 0 || z > ChunkSizeZ - 1)
            {
                return;
            }

            //dont track positions at the bottom of the chunk 
            if (y < 2)
            {
                y = 2;
            }

            if (y < LowestYPos)
            {
                _lowestYPos = y;
            }

            if (y < LowestColumnPositions[x][z])
            {
                LowestColumnPositions[x][z] = y;
            }
        }

        /// <summary>
        /// Raises every column's highest position to at least y in one pass, together with the
        /// chunk maximum.
        /// </summary>
        public void SetHighestYPosForWholeChunk(int y)
        {
            if (y > HighestYPos)
            {
                _highestYPos = y;
            }

            for (int x = 0; x < ChunkSizeX; x++)
            {
                for (int z = 0; z < ChunkSizeZ; z++)
                {
                    if (y > HighestColumnPositions[x][z])
                    {
                        HighestColumnPositions[x][z] = y;
                    }
                }
            }
        }

        /// <summary>
        /// Lowers every column's lowest position to at most y. Unlike SetLowestPos there is no
        /// clamp, so y = 0 is kept.
        /// </summary>
        public void SetLowestYPosForWholeChunk(int y)
        {
            if (y < LowestYPos)
            {
                _lowestYPos = y;
            }

            for (int x = 0; x < ChunkSizeX; x++)
            {
                for (int z = 0; z < ChunkSizeZ; z++)
                {
                    if (y < LowestColumnPositions[x][z])
                    {
                        LowestColumnPositions[x][z] = y;
                    }
                }
            }
        }

        /// <summary>
        /// We set these points for bottoms of our chunk faces in case we are updated by 
        /// a chunk below us that removes a block so it can do its thing before it gets the free and generates its mesh
        /// 
        /// we cant adjust lowest position on neighbors on the fly because it might not be generating from the lowest block
        /// up every time and the whole point of a LowestPos is to win against inevitable threading race conditions - 
        /// brain hurts 
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="near"></param>
        /// <param name="far"></param>
        private void MarkNeighborChunksAsDirty(int x, int y, int z, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight)
        {
            // l / r
            if (x == 0 && left != null)
            {
                // A cell on the x = 0 face borders the left chunk's x = 15 column at the same y
                // and z.
                left.SetLowestPos(ChunkSizeX - 1, y, z);
                left.IsDirty = true;
            }
            else if (x == ChunkSizeX - 1 && right != null)
            {
                // Likewise, the x = 15 face borders the right chunk's x = 0 column.
                right.SetLowestPos(0, y, z);
                right.IsDirty = true;
            }

            // n / f
            if (z == 0 && near != null)
            {
                // z = 0 borders the near chunk's z = 15 column, and z = 15 borders the far chunk's
                // z = 0 column.
                near.SetLowestPos(x, y, ChunkSizeZ - 1);
                near.IsDirty = true;
            }
            else if (z == ChunkSizeZ - 1 && far != null)
            {
                far.SetLowestPos(x, y, 0);
                far.IsDirty = true;
            }

            // corners
            if (x == 0)
            {
                if (nearLeft != null)
                {
                    nearLeft.SetLowestPos(x, y, z);
                    nearLeft.IsDirty = true;
                }

                if (farLeft != null)
                {
                    farLeft.SetLowestPos(x, y, z);
                    farLeft.IsDirty = true;
                }
            }

            if (x == ChunkSizeX - 1)
            {
                if (nearRight != null)
                {
                    nearRight.SetLowestPos(x, y, z);
                    nearRight.IsDirty = true;
                }

                if (farRight != null)
                {
                    farRight.SetLowestPos(x, y, z);
                    farRight.IsDirty = true;
                }
            }

            if (z == 0)
            {
                if (nearLeft != null)
                {
                    nearLeft.SetLowestPos(x, y, z);
                    nearLeft.IsDirty = true;
                }

                if (nearRight != null)
                {
                    nearRight.SetLowestPos(x, y, z);
                    nearRight.IsDirty = true;
                }
            }

            if (z == ChunkSizeZ - 1)
            {
                if (farLeft != null)
                {
                    farLeft.SetLowestPos(x, y, z);
                    farLeft.IsDirty = true;
                }

                if (farRight != null)
                {
                    farRight.SetLowestPos(x, y, z);
                    farRight.IsDirty = true;
                }
            }
        }

        /// <summary>
        /// Extends an edge neighbour's border column down to y only when that column does not reach
        /// so low yet, and marks the neighbour dirty only then. For a removal at (0, 40, 5) with
        /// the left chunk's column [15][5] at 60, that column becomes 40; at 30 it is left alone.
        /// </summary>
        private void UpdateLowestYPosForNeighborChunks(int x, int y, int z, Chunk left, Chunk right, Chunk near, Chunk far)
        {
            // l / r
            if (x == 0 && left != null && left.LowestColumnPositions[ChunkSizeX - 1][z] > y)
            {
                left.SetLowestPos(ChunkSizeX - 1, y, z);
                left.IsDirty = true;
            }
            else if (x == ChunkSizeX - 1 && right != null && right.LowestColumnPositions[0][z] > y)
            {
                right.SetLowestPos(0, y, z);
                right.IsDirty = true;
            }

            // n / f
            if (z == 0 && near != null && near.LowestColumnPositions[x][ChunkSizeZ - 1] > y)
            {
                near.SetLowestPos(x, y, ChunkSizeZ - 1);
                near.IsDirty = true;
            }
            else if (z == ChunkSizeZ - 1 && far != null && far.LowestColumnPositions[x][0] > y)
            {
                far.SetLowestPos(x, y, 0);
                far.IsDirty = true;
            }
        }

        /// <summary>
        /// Forwards a quick removal to the neighbour that owns an out-of-range x/z position,
        /// shifting the coordinates by the chunk size. Corners are tested first, so (-1, y, 16)
        /// goes to the far-left chunk as (15, y, 0). y is never shifted.
        /// </summary>
        private void RemoveBlockForOuterChunkQuick(int posX, int posY, int posZ, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight)
        {
            //corners
            if (posX < 0 && posZ < 0 && nearLeft != null)
            {
                posX = posX + ChunkSizeX;
                posZ = posZ + ChunkSizeZ;
                nearLeft.RemoveNewBlockAtQuick(posX, posY, posZ, true);
            }
            else if (posX < 0 && posZ >= ChunkSizeZ && farLeft != null)
            {
                posX = posX + ChunkSizeX;
                posZ = posZ - ChunkSizeZ;
                farLeft.RemoveNewBlockAtQuick(posX, posY, posZ, true);
            }
            else if (posX >= ChunkSizeX && posZ < 0 && nearRight != null)
            {
                posX = posX - ChunkSizeX;
                posZ = posZ + ChunkSizeZ;
                nearRight.RemoveNewBlockAtQuick(posX, posY, posZ, true);
            }
            else if (posX >= ChunkSizeX && posZ >= ChunkSizeZ && farRight != null)
            {
                posX = posX - ChunkSizeX;
                posZ = posZ - ChunkSizeZ;
                farRight.RemoveNewBlockAtQuick(posX, posY, posZ, true);
            }

            //edges
            else if (posX < 0 && left != null)
            {
                posX = posX + ChunkSizeX;
                left.RemoveNewBlockAtQuick(posX, posY, posZ, true);
            }
            else if (posX >= ChunkSizeX && right != null)
            {
                posX = posX - ChunkSizeX;
                right.RemoveNewBlockAtQuick(posX, posY, posZ, true);
            }
            else if (posZ < 0 && near != null)
            {
                posZ = posZ + ChunkSizeZ;
                near.RemoveNewBlockAtQuick(posX, posY, posZ, true);
            }
            else if (posZ >= ChunkSizeZ && far != null)
            {
                posZ = posZ - ChunkSizeZ;
                far.RemoveNewBlockAtQuick(posX, posY, posZ, true);
            }
        }

        /// <summary>
        /// Forwards a full removal to the neighbour that owns the position, marks that neighbour
        /// dirty and returns its result. Each call passes the neighbours as seen from the target
        /// chunk; chunks that cannot be known from here are passed as null.
        /// </summary>
        private bool RemoveBlockForOuterChunk(int posX, int posY, int posZ, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight)
        {
            bool needsRebuild = false;

            //corners
            if (posX < 0 && posZ < 0 && nearLeft != null)
            {
                posX = posX + ChunkSizeX;
                posZ = posZ + ChunkSizeZ;
                nearLeft.IsDirty = true;
                needsRebuild = nearLeft.RemoveNewBlockAt(posX, posY, posZ, null, near, null, left, null, this, null, null);
            }
            else if (posX < 0 && posZ >= ChunkSizeZ && farLeft != null)
            {
                posX = posX + ChunkSizeX;
                posZ = posZ - ChunkSizeZ;
                farLeft.IsDirty = true;
                needsRebuild = farLeft.RemoveNewBlockAt(posX, posY, posZ, null, far, left, null, null, null, null, this);
            }
            else if (posX >= ChunkSizeX && posZ < 0 && nearRight != null)
            {
                posX = posX - ChunkSizeX;
                posZ = posZ + ChunkSizeZ;
                nearRight.IsDirty = true;
                needsRebuild = nearRight.RemoveNewBlockAt(posX, posY, posZ, near, null, null, right, this, null, null, null);
            }
            else if (posX >= ChunkSizeX && posZ >= ChunkSizeZ && farRight != null)
            {
                posX = posX - ChunkSizeX;
                posZ = posZ - ChunkSizeZ;
                farRight.IsDirty = true;
                needsRebuild = farRight.RemoveNewBlockAt(posX, posY, posZ, far, null, right, null, null, null, this, null);
            }

            //edges
            else if (posX < 0 && left != null)
            {
                posX = posX + ChunkSizeX;
                left.IsDirty = true;
                // Argument order is left, right, near, far, farLeft, farRight, nearLeft, nearRight
                // from the left chunk's point of view. This chunk is its right, nearLeft and
                // farLeft are its near and far, and this chunk's far and near are its farRight and
                // nearRight.
                needsRebuild = left.RemoveNewBlockAt(posX, posY, posZ, null, this, nearLeft, farLeft, null, far, null, near);
            }
            else if (posX >= ChunkSizeX && right != null)
            {
                posX = posX - ChunkSizeX;
                right.IsDirty = true;
                needsRebuild = right.RemoveNewBlockAt(posX, posY, posZ, this, null, nearRight, farRight, far, null, near, null);
            }
            else if (posZ < 0 && near != null)
            {
                posZ = posZ + ChunkSizeZ;
                near.IsDirty = true;
                // For the near chunk, nearLeft and nearRight are its left and right, this chunk is
                // its far, and left and right are its farLeft and farRight.
                needsRebuild = near.RemoveNewBlockAt(posX, posY, posZ, nearLeft, nearRight, null, this, left, right, null, null);
            }
            else if (posZ >= ChunkSizeZ && far != null)
            {
                posZ = posZ - ChunkSizeZ;
                far.IsDirty = true;
                needsRebuild = far.RemoveNewBlockAt(posX, posY, posZ, farLeft, farRight, this, null, null, null, left, right);
            }

            return needsRebuild;
        }

        #region LightingFunctions

        /// <summary>
        /// Recomputes sunlight for a single column.
        /// </summary>
        private void RebuildLightFromSunLight(int x, int z)
        {
            if (!WorldController.Current.LightingEnabled)
                return;

            // start at the top and light our way down this one, slow but worth it people love their lighting!
            BuildLightModelFromYPos(x, z);
        }

        /// <summary>
        /// Recomputes sunlight for all 16 * 16 columns.
        /// </summary>
        private void RebuildLightFromSunLight()
        {
            if (!WorldController.Current.LightingEnabled)
                return;

            //start at the top and light our way down, slow but worth it people love their lighting!
            int x = ChunkSizeX;
            int z = ChunkSizeZ;

            for (int bX = 0; bX < x; bX++)
            {
                for (int bZ = 0; bZ < z; bZ++)
                {
                    BuildLightModelFromYPos(bX, bZ);
                }
            }
        }

        /// <summary>
        /// Walks one column from its highest to its lowest position, carrying a sunlight level
        /// down. Empty cells keep the level, non-empty transparent cells lower it by 1, and a solid
        /// cell drops it to MinLightLevel, after which it is held at no less than MaxLightLevel -
        /// 8. With MaxLightLevel 15, a sun level of 15 and MinLightLevel 0: air stays 15, a
        /// transparent block gets 14, and a solid block and every cell below it get 7.
        /// </summary>
        private void BuildLightModelFromYPos(int x, int z)
        {
            int lightLevel = SunlightController.Current.CurrentSunlightLevel; // start with the max light level 
            for (int bY = HighestColumnPositions[x][z]; bY >= LowestColumnPositions[x][z]; bY--)
            {
                // Solid is tested before transparency, and the level is written after it changes,
                // so a solid cell itself receives the reduced level.
                if (Blocks[x, bY, z].IsBlockSolid)
                {
                    lightLevel = WorldController.Current.MinLightLevel; // we hit something solid on this y axis position lets set that positions light to 0 and carry on our downwards trek
                }
                else if (!Blocks[x, bY, z].IsBlockEmpty && Blocks[x, bY, z].IsBlockTransparent)
                {
                    lightLevel = lightLevel - 1; // we are not empty (air) or solid so we must be a transparent block - lets decrement our light level ready for the next positions on our downward ride of light
                }

                if (lightLevel < WorldController.Current.MaxLightLevel - 8)
                {
                    lightLevel = WorldController.Current.MaxLightLevel - 8;
                }
                
                // This skip only applies when MinLightLevel is above the floor applied just
                // before.
                if (lightLevel < WorldController.Current.MinLightLevel)
                {
                    continue;
                }

                // Light data is created on first write. Sunlight goes to LightLevel, separate from
                // LightLevelFromLight, which is written by light sources.
                if (Blocks[x, bY, z].BlockLightData == null)
                {
                    Blocks[x, bY, z].BlockLightData = new BlockLightData() { };
                }

                Blocks[x, bY, z].BlockLightData.LightLevel = (byte)lightLevel;
		    }
        }

        /// <summary>
        /// Spreads every registered light source again, optionally taking each one out first.
        /// </summary>
        private void RebuildLightSources(Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, bool removeLightSourcesFirst = false)
        {
            // The list is copied under LightSourcesLock and the lock is released, so the spreading
            // below, which takes BlockLock, runs without holding LightSourcesLock.
            List<Vector3> lightSourcesCopy = new List<Vector3>();
            lock(LightSourcesLock)
            {
                lightSourcesCopy.AddRange(LightSources);
            }

            // The removal pass resets each light's slots, and the add pass below writes them
            // again.
            if (removeLightSourcesFirst)
            {
                for (int index = 0; index < lightSourcesCopy.Count; index++)
                {
                    Vector3 lightPos = lightSourcesCopy[index];
                    RebuildLightSource(lightPos, left, right, near, far, farLeft, farRight, nearLeft, nearRight, true);
                }
            }

            for (int index = 0; index < lightSourcesCopy.Count; index++)
            {
                Vector3 lightPos = lightSourcesCopy[index];
                RebuildLightSource(lightPos, left, right, near, far, farLeft, farRight, nearLeft, nearRight);
            }
        }

        /// <summary>
        /// Spreads one light source around lightPos, or takes it back out when remove is set. The
        /// origin cell's LightLevelFromLight is raised or lowered by SaturatedLightLevel and kept
        /// at 0 or more. Then a diamond of columns around the origin, going up and down, is passed
        /// cell by cell to ApplyLighting. Light-emitting terrain items use their own radius and
        /// colour; other positions use the world's LightDistance and AmbientLightColor.
        /// </summary>
        private void RebuildLightSource(Vector3 lightPos, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, bool remove = false)
        {
            if (!WorldController.Current.LightingEnabled)
                return;

            // get the position and the light level and apply it that was when we call the propagate light
            int x = (int)lightPos.x;
            int y = (int)lightPos.y;
            int z = (int)lightPos.z;

            // The origin cell always changes, so the chunk is marked dirty before any other work.
            IsDirty = true;

            lock (BlockLock)
            {
                if(Blocks[x, y, z].BlockLightData == null)
                {
                    Blocks[x, y, z].BlockLightData = new BlockLightData();
                }

                //get the lightlevel so far and add our saturation to it
                int lightLevel = Blocks[x, y, z].BlockLightData.LightLevelFromLight;
                lightLevel = lightLevel + (remove ? -WorldController.Current.SaturatedLightLevel : WorldController.Current.SaturatedLightLevel);
                
                // Removal can take the origin's level below 0, so it is clamped before the byte
                // cast.
                if(lightLevel < 0)
                {
                    lightLevel = 0;
                }

                Blocks[x, y, z].BlockLightData.LightLevelFromLight = (byte)lightLevel;

                byte lightRadius = WorldController.Current.LightDistance;
                Color lightColor = WorldController.Current.AmbientLightColor;

                if(Blocks[x, y, z].TerrainItemType != TerrainItemTypes.None)
                {
                    TerrainItem item = TerrainItemController.Current.GetTerrainItemByType(Blocks[x, y, z].TerrainItemType);
                    if(item != null && item.IsLightEmitting)
                    {
                        lightRadius = item.LightRadius;
                        lightColor = item.LightColor;
                    }
                }

                // The radius becomes a span covering both sides plus the origin: a radius of 2
                // gives 5, so the east-west step ewr runs 0..4.
                lightRadius *= 2;
                lightRadius += 1; //as we also include the cell we start from (y = 0; x + = 0; z += 0).


                // North-south steps run while ewr + nsr stays below the span, and each vertical
                // column runs while ud is below span - ewr. With a span of 5 the offsets therefore
                // satisfy |x| + |z| <= 4 and |x| + |y| <= 4.
                for (int ewr = 0; ewr < lightRadius; ewr++)
                {
                    int x1 = ewr;
                    int x2 = -ewr;

                    for (int nsr = 0; nsr < lightRadius - ewr; nsr++)
                    {
                        int z1 = nsr;
                        int z2 = -nsr;

                        //apply light source in nsr-ewr mixing pattern
                        PerformLightFill_UpDown(lightRadius, ewr, lightPos, x1, z1, true, remove, left, right, near, far, farLeft, farRight, nearLeft, nearRight, lightColor);
                        // The four sign combinations cover all four quadrants. When ewr or nsr is
                        // 0 the positive and negative offsets coincide, so those columns are
                        // visited more than once, and each revisit rewrites the same slot for the
                        // same light.
                        PerformLightFill_UpDown(lightRadius, ewr, lightPos, x1, z2, true, remove, left, right, near, far, farLeft, farRight, nearLeft, nearRight, lightColor);
                        PerformLightFill_UpDown(lightRadius, ewr, lightPos, x2, z1, true, remove, left, right, near, far, farLeft, farRight, nearLeft, nearRight, lightColor);
                        PerformLightFill_UpDown(lightRadius, ewr, lightPos, x2, z2, true, remove, left, right, near, far, farLeft, farRight, nearLeft, nearRight, lightColor);

                        // The second group repeats the same columns going downwards from the
                        // light's own y.
                        PerformLightFill_UpDown(lightRadius, ewr, lightPos, x1, z1, false, remove, left, right, near, far, farLeft, farRight, nearLeft, nearRight, lightColor);
                        PerformLightFill_UpDown(lightRadius, ewr, lightPos, x1, z2, false, remove, left, right, near, far, farLeft, farRight, nearLeft, nearRight, lightColor);
                        PerformLightFill_UpDown(lightRadius, ewr, lightPos, x2, z1, false, remove, left, right, near, far, farLeft, farRight, nearLeft, nearRight, lightColor);
                        PerformLightFill_UpDown(lightRadius, ewr, lightPos, x2, z2, false, remove, left, right, near, far, farLeft, farRight, nearLeft, nearRight, lightColor);
                    }
                }
            }
        }

        /// <summary>
        /// Lights one vertical column at horizontal offset (posX, posZ) from the light, going up or
        /// down from its y. The distance passed on is ewr, the east-west step. The column stops at
        /// the first cell ApplyLighting reports as solid, so light does not pass a solid block
        /// within a column.
        /// </summary>
        private void PerformLightFill_UpDown(byte lightRadius, int ewr, Vector3 lightPos, int posX, int posZ, bool isUp, bool remove, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, Color lightColor)
        {
            for (int ud = 0; ud < lightRadius - ewr; ud++)
            {
                int y1 = isUp ? ud : -ud;

                Vector3 pos = lightPos;
                pos.x += posX;
                pos.y += y1;
                pos.z += posZ;

                bool isFinished = ApplyLighting(lightPos, (int)pos.x, (int)pos.y, (int)pos.z, ewr,
                    remove, left, right, near, far,
                    farLeft, farRight, nearLeft, nearRight, lightColor);

                if (isFinished)
                {
                    //if so lets not bother doing the subsequent pos as it will make no difference
                    return;
                }
            }
        }

        /// <summary>
        /// Writes one light source's share into one cell and recomputes the cell's total. Returns
        /// true only for a solid cell, which ends the caller's column. Cells outside the chunk are
        /// passed to ApplyLightingForOuterChunk.
        /// </summary>
        private bool ApplyLighting(Vector3 lightPos, int posX, int posY, int posZ, int distanceFromLightPos,
            bool remove, Chunk left, Chunk right, Chunk near, Chunk far, 
            Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, Color lightColor)
        {
            if (posX < 0 || posX >= ChunkSizeX || posY < 0 || posY >= ChunkSizeY || posZ < 0 || posZ >= ChunkSizeZ)
            {
                return ApplyLightingForOuterChunk(lightPos, posX, posY, posZ, distanceFromLightPos, remove, 
                    left, right, near, far, farLeft, farRight,  nearLeft,  nearRight, lightColor);
            }

            if (Blocks[posX, posY, posZ].BlockLightData == null)
            {
                Blocks[posX, posY, posZ].BlockLightData = new BlockLightData();
            }

            // A solid cell loses all of its light-source level, not just this light's share; its
            // slots in BlockLightLevels are left unchanged.
            if (Blocks[posX, posY, posZ].IsBlockSolid)
            {
                Blocks[posX, posY, posZ].BlockLightData.LightLevelFromLight = 0; // cant shine through walls if it was not saturated before the block was place we remove that light
                return true;
            }

            //calculate the packed keys for the local position and light position
            Vector3 localPos = new Vector3(posX, posY, posZ);
            // Both positions are packed, so each slot can identify its light by PackedLightPos.
            int localPackedKey = localPos.ToPackedInt();
            int lightPackedKey = lightPos.ToPackedInt();

            // Distance 0, the origin column, is treated as 1 to avoid dividing by zero. With
            // SaturatedLightLevel 10, a distance of 3 gives 10 / 3 = 3 in integer division.
            distanceFromLightPos = distanceFromLightPos == 0 ? 1 : distanceFromLightPos;

            //figure out this units illumination value to be applied
            byte lightLevel = (byte)(WorldController.Current.SaturatedLightLevel / distanceFromLightPos);

            LightBlockData[] blockLightData = null;
            // The first light to reach a cell creates its three slots.
            if(!BlockLightLevels.ContainsKey(localPackedKey))
            {
                blockLightData = new LightBlockData[] { LightBlockData.Empty, LightBlockData.Empty, LightBlockData.Empty };
                BlockLightLevels.Add(localPackedKey, blockLightData);
            }
            else
            {
                blockLightData = BlockLightLevels[localPackedKey];

                // When all three slots hold other lights, this light is ignored for the cell, and
                // returning false lets the column continue past it. A PackedLightPos of 0 counts
                // as a free slot.
                if(blockLightData[0].PackedLightPos != 0 && blockLightData[0].PackedLightPos != lightPackedKey &&
                    blockLightData[1].PackedLightPos != 0 && blockLightData[1].PackedLightPos != lightPackedKey &&
                    blockLightData[2].PackedLightPos != 0 && blockLightData[2].PackedLightPos != lightPackedKey)
                {
                    return false;
                }
            }

            // The slot already owned by this light is preferred, so spreading again or removing
            // updates it in place; otherwise the first free slot is taken.
            int index = -1;
            for(int i = 0; i < blockLightData.Length; i++)
            {
                if(blockLightData[i].PackedLightPos == lightPackedKey)
                {
                    index = i;
                    break;
                }
            }

            if(index == -1)
            {
                for (int i = 0; i < blockLightData.Length; i++)
                {
                    if (blockLightData[i].PackedLightPos == 0)
                    {
                        index = i;
                        break;
                    }
                }
            }

            if (index == -1)
            {
                return false;
            }

            if(!remove)
            {
                blockLightData[index].LightLevel = lightLevel;
                blockLightData[index].LightColor = lightColor;
                blockLightData[index].PackedLightPos = lightPackedKey;
            }
            else
            {
                // Removal resets this light's slot to LightBlockData.Empty instead of subtracting
                // a level.
                blockLightData[index] = LightBlockData.Empty;
            }

            // The total is the sum of the three slots' levels, capped at SaturatedLightLevel: with
            // a cap of 10, slots of 6 and 7 give 10. Colours are summed channel by channel,
            // starting from black.
            int totalLightLevel = 0;
            Color totalLightColor = ColorBlack;
            for (int i = 0; i < blockLightData.Length; i++)
            {
                totalLightLevel += blockLightData[i].LightLevel;
                totalLightColor.r += blockLightData[i].LightColor.r;
                totalLightColor.g += blockLightData[i].LightColor.g;
                totalLightColor.b += blockLightData[i].LightColor.b;
            }

            if (totalLightLevel > WorldController.Current.SaturatedLightLevel)
            {
                Blocks[posX, posY, posZ].BlockLightData.LightLevelFromLight = WorldController.Current.SaturatedLightLevel;
            }
            else
            {
                Blocks[posX, posY, posZ].BlockLightData.LightLevelFromLight = (byte)totalLightLevel;
            }

            Blocks[posX, posY, posZ].BlockLightData.LightColor = totalLightColor;

            // On the removal path, colour channels below 0 are raised to 0.
            if(remove)
            {
                if(Blocks[posX, posY, posZ].BlockLightData.LightColor.r < 0)
                {
                    Blocks[posX, posY, posZ].BlockLightData.LightColor.r = 0;
                }

                if(Blocks[posX, posY, posZ].BlockLightData.LightColor.g < 0)
                {
                    Blocks[posX, posY, posZ].BlockLightData.LightColor.g = 0;
                }

                if(Blocks[posX, posY, posZ].BlockLightData.LightColor.b < 0)
                {
                    Blocks[posX, posY, posZ].BlockLightData.LightColor.b = 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves a lighting step that left this chunk into the neighbour that owns the cell. The
        /// light position and the cell are both shifted by the chunk size so packed keys stay
        /// consistent in the neighbour's frame, and the neighbour is marked dirty and given its own
        /// neighbours as seen from its side. If that neighbour is null, or only y is out of range,
        /// false is returned and the column carries on.
        /// </summary>
        private bool ApplyLightingForOuterChunk(Vector3 pos, int posX, int posY, int posZ, int distanceFromLightPos,
            bool remove, Chunk left, Chunk right, Chunk near, Chunk far,
            Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, Color lightColor)
        {
            //corners
            if (posX < 0 && posZ < 0 && nearLeft != null)
            {
                // Example: a cell at (-1, y, -1) with the light at (2, y, 1) becomes cell (15, y,
                // 15) and light (18, y, 17) in the near-left chunk.
                pos.x = pos.x + ChunkSizeX;
                posX = posX + ChunkSizeX;
                pos.z = pos.z + ChunkSizeZ;
                posZ = posZ + ChunkSizeZ;
                nearLeft.IsDirty = true;
                return nearLeft.ApplyLighting(pos, posX, posY, posZ, distanceFromLightPos, remove, 
                    null, near, null, left, null, this, null, null,
                    lightColor);
            }
            else if (posX < 0 && posZ >= ChunkSizeZ && farLeft != null)
            {
                pos.x = pos.x + ChunkSizeX;
                posX = posX + ChunkSizeX;
                pos.z = pos.z - ChunkSizeZ;
                posZ = posZ - ChunkSizeZ;
                farLeft.IsDirty = true;
                return farLeft.ApplyLighting(pos, posX, posY, posZ, distanceFromLightPos, remove, 
                    null, far, left, null, null, null, null, this,
                    lightColor);
            }
            else if (posX >= ChunkSizeX && posZ < 0 && nearRight != null)
            {
                pos.x = pos.x - ChunkSizeX;
                posX = posX - ChunkSizeX;
                pos.z = pos.z + ChunkSizeZ;
                posZ = posZ + ChunkSizeZ;
                nearRight.IsDirty = true;
                return nearRight.ApplyLighting(pos, posX, posY, posZ, distanceFromLightPos, remove, 
                    near, null, null, right, this, null, null, null,
                    lightColor);
            }
            else if (posX >= ChunkSizeX && posZ >= ChunkSizeZ && farRight != null)
            {
                pos.x = pos.x - ChunkSizeX;
                posX = posX - ChunkSizeX;
                pos.z = pos.z - ChunkSizeZ;
                posZ = posZ - ChunkSizeZ;
                farRight.IsDirty = true;
                return farRight.ApplyLighting(pos, posX, posY, posZ, distanceFromLightPos, remove, 
                    far, null, right, null, null, null, this, null,
                    lightColor);
            }
            //edges
            else if (posX < 0 && left != null)
            {
                // The single-axis cases come after the corners, so a position outside on both axes
                // only reaches here when the matching corner neighbour is null.
                pos.x = pos.x + ChunkSizeX;
                posX = posX + ChunkSizeX;
                left.IsDirty = true;
                return left.ApplyLighting(pos, posX, posY, posZ, distanceFromLightPos, remove, 
                    null, this, nearLeft, farLeft, null, far, null, near,
                    lightColor);
            }
            else if (posX >= ChunkSizeX && right != null)
            {
                pos.x = pos.x - ChunkSizeX;
                posX = posX - ChunkSizeX;
                right.IsDirty = true;
                return right.ApplyLighting(pos, posX, posY, posZ, distanceFromLightPos, remove, 
                    this, null, nearRight, farRight, far, null, near, null,
                    lightColor);
            }
            else if (posZ < 0 && near != null)
            {
                pos.z = pos.z + ChunkSizeZ;
                posZ = posZ + ChunkSizeZ;
                near.IsDirty = true;
                return near.ApplyLighting(pos, posX, posY, posZ, distanceFromLightPos, remove, 
                    nearLeft, nearRight, null, this, left, right, null, null,
                    lightColor);
            }
            else if (posZ >= ChunkSizeZ && far != null)
            {
                pos.z = pos.z - ChunkSizeZ;
                posZ = posZ - ChunkSizeZ;
                far.IsDirty = true;
                return far.ApplyLighting(pos, posX, posY, posZ, distanceFromLightPos, remove, 
                    farLeft, farRight, this, null, null, null, left, right,
                    lightColor);
            }

            return false;
        }

        /// <summary>
        /// Returns true when none of the six neighbours of (x, y, z) has any light-source level.
        /// Cells on the top and bottom layers return true at once, and at a chunk border a missing
        /// neighbour chunk makes it return false.
        /// </summary>
        private bool AreSurroundingBlocksDark(int x, int y, int z, Chunk left, Chunk right, Chunk near, Chunk far)
        {
            if (y <= 0 || y >= ChunkSizeY - 1)
            {
                return true;
            }

            int x1 = -1;
            int x2 = -1;
            int z1 = -1;
            int z2 = -1;

            x1 = x - 1;
            x2 = x + 1;
            z1 = z - 1;
            z2 = z + 1;

            if (x1 < 0)
            {
                x1 = x1 + ChunkSizeX;
                if (left == null || (left != null && left.Blocks[x1, y, z].BlockLightData != null && left.Blocks[x1, y, z].BlockLightData.LightLevelFromLight > 0))
                {
                    return false;
                }
            }
            else if (x2 >= ChunkSizeX)
            {
                x2 = x2 - ChunkSizeX;
                if (right == null || (right != null && right.Blocks[x2, y, z].BlockLightData != null && right.Blocks[x2, y, z].BlockLightData.LightLevelFromLight > 0))
                {
                    return false;
                }
            }


            if (z1 < 0)
            {
                z1 = z1 + ChunkSizeZ;
                if (near == null || (near != null && near.Blocks[x, y, z1].BlockLightData != null && near.Blocks[x, y, z1].BlockLightData.LightLevelFromLight > 0))
                {
                    return false;
                }
            }
            else if (z2 >= ChunkSizeZ)
            {
                z2 = z2 - ChunkSizeZ;
                if (far == null || (far != null && far.Blocks[x, y, z2].BlockLightData != null && far.Blocks[x, y, z2].BlockLightData.LightLevelFromLight > 0))
                {
                    return false;
                }
            }

            if (Blocks[x2, y, z].BlockLightData != null && Blocks[x2, y, z].BlockLightData.LightLevelFromLight > 0)
            {
                return false;
            }
            else if (Blocks[x1, y, z].BlockLightData != null && Blocks[x1, y, z].BlockLightData.LightLevelFromLight > 0)
            {
                return false;
            }
            else if (Blocks[x, y + 1, z].BlockLightData != null && Blocks[x, y + 1, z].BlockLightData.LightLevelFromLight > 0)
            {
                return false;
            }
            else if (Blocks[x, y - 1, z].BlockLightData != null && Blocks[x, y - 1, z].BlockLightData.LightLevelFromLight > 0)
            {
                return false;
            }
            else if (Blocks[x, y, z2].BlockLightData != null && Blocks[x, y, z2].BlockLightData.LightLevelFromLight > 0)
            {
                return false;
            }
            else if (Blocks[x, y, z1].BlockLightData != null && Blocks[x, y, z1].BlockLightData.LightLevelFromLight > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Collects the six neighbouring blocks, reaching into edge neighbours at borders. Returns
        /// the highest of their sunlight levels, or of their light-source levels when
        /// getFromLightValue is set.
        /// </summary>
        private byte GetHighestLightLevel(int x, int y, int z, Chunk left, Chunk right, Chunk near, Chunk far, bool getFromLightValue = false)
        {
            Block top = GetBlockAtPosition(x, y + 1, z, left, right, near, far);
            Block bottom = GetBlockAtPosition(x, y - 1, z, left, right, near, far);
            Block blockleft = GetBlockAtPosition(x - 1, y, z, left, right, near, far);
            Block blockright = GetBlockAtPosition(x + 1, y, z, left, right, near, far);
            Block blocknear = GetBlockAtPosition(x, y, z - 1, left, right, near, far);
            Block blockfar = GetBlockAtPosition(x, y, z + 1, left, right, near, far);

            return GetHighestLightLevel(top, bottom, blockleft, blockright, blocknear, blockfar, getFromLightValue);
        }

        /// <summary>
        /// Starts at 0 and keeps the larger value for each neighbour that has light data;
        /// neighbours without light data count as 0.
        /// </summary>
        private byte GetHighestLightLevel(Block top, Block bottom, Block left, Block right, Block near, Block far, bool getFromLightValue = false)
        {
            byte ret = 0;
            if(getFromLightValue)
            {
                if (top.BlockLightData != null && top.BlockLightData.LightLevelFromLight > ret)
                {
                    ret = top.BlockLightData.LightLevelFromLight;
                }
                if (bottom.BlockLightData != null && bottom.BlockLightData.LightLevelFromLight > ret)
                {
                    ret = bottom.BlockLightData.LightLevelFromLight;
                }
                if (left.BlockLightData != null && left.BlockLightData.LightLevelFromLight > ret)
                {
                    ret = left.BlockLightData.LightLevelFromLight;
                }
                if (right.BlockLightData != null && right.BlockLightData.LightLevelFromLight > ret)
                {
                    ret = right.BlockLightData.LightLevelFromLight;
                }
                if (near.BlockLightData != null && near.BlockLightData.LightLevelFromLight > ret)
                {
                    ret = near.BlockLightData.LightLevelFromLight;
                }
                if (far.BlockLightData != null && far.BlockLightData.LightLevelFromLight > ret)
                {
                    ret = far.BlockLightData.LightLevelFromLight;
                }
            }
            else
            {
                if (top.BlockLightData != null && top.BlockLightData.LightLevel > ret)
                {
                    ret = top.BlockLightData.LightLevel;
                }
                if (bottom.BlockLightData != null && bottom.BlockLightData.LightLevel > ret)
                {
                    ret = bottom.BlockLightData.LightLevel;
                }
                if (left.BlockLightData != null && left.BlockLightData.LightLevel > ret)
                {
                    ret = left.BlockLightData.LightLevel;
                }
                if (right.BlockLightData != null && right.BlockLightData.LightLevel > ret)
                {
                    ret = right.BlockLightData.LightLevel;
                }
                if (near.BlockLightData != null && near.BlockLightData.LightLevel > ret)
                {
                    ret = near.BlockLightData.LightLevel;
                }
                if (far.BlockLightData != null && far.BlockLightData.LightLevel > ret)
                {
                    ret = far.BlockLightData.LightLevel;
                }
            }

            return ret;
        }
        #endregion LightingFunctions

        #region Drawing
        /// <summary>
        /// Shared starting colour for light totals. Color is a struct, so each copy taken in
        /// ApplyLighting is summed independently of this field.
        /// </summary>
        private static Color ColorBlack = Color.black;

        /// <summary>
        /// Uploads one ChunkMeshData into a Unity mesh on a pooled GameObject. A pooled object is
        /// taken only when the buffer has none yet. It is then parented under WorldChunks, placed
        /// unrotated at (cx, cy, cz), and given exact-size copies of the buffers.
        /// </summary>
        private void GenerateChunkMesh(int cx, int cy, int cz, ChunkMeshData chunkMesh, string poolName)
        {
            if(chunkMesh.Mesh == null)
            {
                chunkMesh.Mesh = ObjectPoolerController.Current.GetObjectOfType(poolName); // get another Game Object to store this mesh in becuase we only have about 60000 to out list
                chunkMesh.Mesh.SetActive(true);
            }

            chunkMesh.Mesh.transform.parent = WorldController.Current.WorldChunks.transform; // parent this object for neatness
            chunkMesh.Mesh.transform.position = new Vector3(cx, cy, cz);
            chunkMesh.Mesh.transform.rotation = Quaternion.identity;

            Mesh mesh = chunkMesh.Mesh.GetComponent<MeshFilter>().mesh;
            // Clearing first removes the old triangles, so assigning the new vertices never leaves
            // indexes pointing past the new vertex count.
            mesh.Clear();

            // A buffer's Data array can be longer than its Size, so only the first Size elements
            // are copied. For Size 96 against a Data length of 128, the Unity arrays get 96
            // entries.
            Vector3[] verts = new Vector3[chunkMesh.Verts.Size];
            int[] indexes = new int[chunkMesh.Indexes.Size];
            Vector2[] uvs = new Vector2[chunkMesh.UVs.Size];
            Color[] colors = new Color[chunkMesh.Colors.Size];

            try
            {
                Array.Copy(chunkMesh.Verts.Data, verts, chunkMesh.Verts.Size);
                Array.Copy(chunkMesh.Indexes.Data, indexes, chunkMesh.Indexes.Size);
                Array.Copy(chunkMesh.UVs.Data, uvs, chunkMesh.UVs.Size);
                Array.Copy(chunkMesh.Colors.Data, colors, chunkMesh.Colors.Size);

                // Vertices are assigned before triangles, so every index is in range when the
                // triangles are set.
                mesh.vertices = verts;
                mesh.triangles = indexes;
                mesh.uv = uvs;
                mesh.colors = colors;

                // Normals are computed from the triangles, and TangentSolver then fills the
                // tangents.
                mesh.RecalculateNormals();
                TangentSolver.SolveTangentsFast(mesh);
            }
            catch (Exception e)
            {
                // On failure the mesh keeps whatever was assigned so far, and the four logged
                // triples compare each buffer's capacity, copied length and Size.
                Debug.LogException(e);
                Debug.LogErrorFormat("Verts: {0} - {1} - {2}", chunkMesh.Verts.Data.Length, verts.Length, chunkMesh.Verts.Size);
                Debug.LogErrorFormat("Indexes: {0} - {1} - {2}", chunkMesh.Indexes.Data.Length, indexes.Length, chunkMesh.Indexes.Size);
                Debug.LogErrorFormat("UVs: {0} - {1} - {2}", chunkMesh.UVs.Data.Length, uvs.Length, chunkMesh.UVs.Size);
                Debug.LogErrorFormat("Colors: {0} - {1} - {2}", chunkMesh.Colors.Data.Length, colors.Length, chunkMesh.Colors.Size);
            }

            BoxCollider collider = chunkMesh.Mesh.GetComponentInChildren<BoxCollider>();
            if(collider != null)
            {
                // Any BoxCollider under the object is sized to the whole chunk: centre (8, 64, 8)
                // and size (16, 128, 16) in local units.
                collider.center = new Vector3(ChunkSizeX / 2, ChunkSizeY / 2, ChunkSizeZ / 2);
                collider.size = new Vector3(ChunkSizeX, ChunkSizeY, ChunkSizeZ);
            }
        }

        /// <summary>
        /// Builds fresh Unity meshes from the four ray buffers and the camera buffer and assigns
        /// them to the MeshColliders on the named material mesh's controller. Ray collider i
        /// receives RayCollision[i], so the controller's RayCollider array needs at least four
        /// entries.
        /// </summary>
        private void GenerateColliderMeshes(int cx, int cy, int cz, string controllerMeshName)
        {
            if(ChunkMeshes.Count <= 0)
            {
                return;
            }

            ChunkMeshController controller = ChunkMeshes[controllerMeshName].Mesh.GetComponent<ChunkMeshController>();
            if (controller.RayCollider != null)
            {
                // 0 - top left quadrant
                // 1 - bottom left quadrant
                // 2 - top right quadrant
                // 3 - bottom right quadrant
                int index = 0;
                foreach(ChunkCollisionMeshData meshData in this.RayCollision)
                {
                    // A new Mesh is created for each buffer on every call; the collider's previous
                    // mesh is replaced, not reused.
                    Mesh collisionMesh = new Mesh();
                    collisionMesh.name = controllerMeshName + " - Ray Collider Mesh";

                    Vector3[] verts = new Vector3[meshData.Verts.Size];
                    int[] indexes = new int[meshData.Indexes.Size];

                    Array.Copy(meshData.Verts.Data, verts, meshData.Verts.Size);
                    Array.Copy(meshData.Indexes.Data, indexes, meshData.Indexes.Size);

                    collisionMesh.vertices = verts;
                    collisionMesh.triangles = indexes;

                    controller.RayCollider[index].sharedMesh = null;
                    controller.RayCollider[index].sharedMesh = collisionMesh;

                    index++;
                }
            }

            if(controller.CameraCollider != null)
            {
                Mesh collisionMesh = new Mesh();
                collisionMesh.name = controllerMeshName + " - Camera Collider Mesh";

                Vector3[] verts = new Vector3[this.CameraCollision.Verts.Size];
                int[] indexes = new int[this.CameraCollision.Indexes.Size];

                Array.Copy(this.CameraCollision.Verts.Data, verts, this.CameraCollision.Verts.Size);
                Array.Copy(this.CameraCollision.Indexes.Data, indexes, this.CameraCollision.Indexes.Size);

                collisionMesh.vertices = verts;
                collisionMesh.triangles = indexes;

                controller.CameraCollider.sharedMesh = null;
                controller.CameraCollider.sharedMesh = collisionMesh;
            }
        }

        /// <summary>
        /// Long overload for ReusableList counts; the cast assumes the count fits in an int.
        /// </summary>
        private void AddIndexes(ReusableList<int> index, long vertCount)
        {
            AddIndexes(index, (int)vertCount);
        }

        /// <summary>
        /// Adds two triangles for the quad whose first vertex is vertCount: (v, v+1, v+2) and (v+2,
        /// v+3, v). For vertCount 8 this adds 8, 9, 10, 10, 11, 8. Callers pass the vertex count
        /// from before the face's four corners were added.
        /// </summary>
        private void AddIndexes(ReusableList<int> index, int vertCount)
        {
            index.Add6(vertCount + 0, vertCount + 1, vertCount + 2,
                vertCount + 2, vertCount + 3, vertCount + 0);
        }

        /// <summary>
        /// Reads this chunk's own block, returning Block.Unknown for any coordinate outside it.
        /// </summary>
        private Block GetBlockAtLocalPosition(int x, int y, int z)
        {
            if (x < 0 || x >= ChunkSizeX || y < 0 || y >= ChunkSizeY || z < 0 || z >= ChunkSizeZ)
            {
                return Block.Unknown;
            }

            return Blocks[x, y, z];
        }

        /// <summary>
        /// Reads a block that may lie one step past a horizontal edge. Inside the chunk it reads
        /// Blocks directly; otherwise x is checked before z, and the position is shifted into one
        /// edge neighbour. Positions past both x and z, past y, or with a null neighbour give
        /// Block.Unknown: (-1, 5, 16) goes to the left chunk as (15, 5, 16), which is outside that
        /// chunk too.
        /// </summary>
        private Block GetBlockAtPosition(int x, int y, int z, Chunk left, Chunk right, Chunk near, Chunk far)
        {
            if (x >= 0 && x < ChunkSizeX && y >= 0 && y < ChunkSizeY && z >= 0 && z < ChunkSizeZ)
            {
                try
                {
                    return Blocks[x, y, z];
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("{0}:{1}:{2} - {3}", x, y, z, HighestColumnPositions[x][z]);
                    Debug.LogException(ex);
                }
            }

            if (x < 0 && left != null)
            {
                x = x + ChunkSizeX;
                return left.GetBlockAtLocalPosition(x, y, z);
            }
            else if (x >= ChunkSizeX && right != null)
            {
                x = x - ChunkSizeX;
                return right.GetBlockAtLocalPosition(x, y, z);
            }
            else if (z < 0 && near != null)
            {
                z = z + ChunkSizeZ;
                return near.GetBlockAtLocalPosition(x, y, z);
            }
            else if (z >= ChunkSizeZ && far != null)
            {
                z = z - ChunkSizeZ;
                return far.GetBlockAtLocalPosition(x, y, z);
            }

            return Block.Unknown;
        }

        /// <summary>
        /// Appends a unit cube centred on (x, y, z) rather than cornered at it, as 24 vertices and
        /// 36 indexes. Index values are offset by cubeCount * 24, so cubeCount must equal the
        /// number of cubes already in the vertex list.
        /// </summary>
        private void CreateCubeAt(int x, int y, int z, ReusableList<Vector3> verts, ReusableList<int> index, int cubeCount)
        {
            //front
            verts.Add(new Vector3(x + 0.5f, y + -0.5f, z + 0.5f)); //0
            verts.Add(new Vector3(x + -0.5f, y + -0.5f, z + 0.5f)); //1
            verts.Add(new Vector3(x + 0.5f, y + 0.5f, z + 0.5f)); //2
            verts.Add(new Vector3(x + -0.5f, y + 0.5f, z + 0.5f)); //3

            //back
            verts.Add(new Vector3(x + 0.5f, y + 0.5f, z + -0.5f)); //4
            verts.Add(new Vector3(x + -0.5f, y + 0.5f, z + -0.5f)); //5
            verts.Add(new Vector3(x + 0.5f, y + -0.5f, z + -0.5f)); //6
            verts.Add(new Vector3(x + -0.5f, y + -0.5f, z + -0.5f)); //7

            //top
            verts.Add(new Vector3(x + 0.5f, y + 0.5f, z + 0.5f)); //8
            verts.Add(new Vector3(x + -0.5f, y + 0.5f, z + 0.5f)); //9
            verts.Add(new Vector3(x + 0.5f, y + 0.5f, z + -0.5f)); //10
            verts.Add(new Vector3(x + -0.5f, y + 0.5f, z + -0.5f)); //11

            //bottom
            verts.Add(new Vector3(x + 0.5f, y + -0.5f, z + -0.5f)); //12
            verts.Add(new Vector3(x + -0.5f, y + -0.5f, z + 0.5f)); //13
            verts.Add(new Vector3(x + -0.5f, y + -0.5f, z + -0.5f)); //14
            verts.Add(new Vector3(x + 0.5f, y + -0.5f, z + 0.5f)); //15

            //left
            verts.Add(new Vector3(x + -0.5f, y + -0.5f, z + 0.5f)); //16
            verts.Add(new Vector3(x + -0.5f, y + 0.5f, z + -0.5f)); //17
            verts.Add(new Vector3(x + -0.5f, y + -0.5f, z + -0.5f)); //18
            verts.Add(new Vector3(x + -0.5f, y + 0.5f, z + 0.5f)); //19

            //right
            verts.Add(new Vector3(x + 0.5f, y + -0.5f, z + -0.5f)); //20
            verts.Add(new Vector3(x + 0.5f, y + 0.5f, z + 0.5f)); //21
            verts.Add(new Vector3(x + 0.5f, y + -0.5f, z + 0.5f)); //22
            verts.Add(new Vector3(x + 0.5f, y + 0.5f, z + -0.5f)); //23

            int vertCount = cubeCount * 24;

            //Front
            index.Add(vertCount + 0);
            index.Add(vertCount + 3);
            index.Add(vertCount + 1);
            index.Add(vertCount + 0);
            index.Add(vertCount + 2);
            index.Add(vertCount + 3);

            //Back
            index.Add(vertCount + 8);
            index.Add(vertCount + 5);
            index.Add(vertCount + 9);
            index.Add(vertCount + 8);
            index.Add(vertCount + 4);
            index.Add(vertCount + 5);

            //bottom
            index.Add(vertCount + 10);
            index.Add(vertCount + 7);
            index.Add(vertCount + 11);
            index.Add(vertCount + 10);
            index.Add(vertCount + 6);
            index.Add(vertCount + 7);

            //top
            index.Add(vertCount + 12);
            index.Add(vertCount + 13);
            index.Add(vertCount + 14);
            index.Add(vertCount + 12);
            index.Add(vertCount + 15);
            index.Add(vertCount + 13);

            //left
            index.Add(vertCount + 16);
            index.Add(vertCount + 17);
            index.Add(vertCount + 18);
            index.Add(vertCount + 16);
            index.Add(vertCount + 19);
            index.Add(vertCount + 17);

            //right
            index.Add(vertCount + 20);
            index.Add(vertCount + 21);
            index.Add(vertCount + 22);
            index.Add(vertCount + 20);
            index.Add(vertCount + 23);
            index.Add(vertCount + 21);
        }

        /// <summary>
        /// Puts a terrain item block into the shared flowers mesh. A missing item reference on the
        /// block data is filled in from the block's TerrainItemType and stored back. Items with a
        /// model are copied in as a model, items with a pattern are drawn per pattern cell, and
        /// items with neither add nothing.
        /// </summary>
        private void AddBlockAsTerrainItemToMesh(Block block,
            int x, int y, int z,
            Block left, Block right, Block top, Block bottom, Block near, Block far)
        {
            BlockTypeTerrainItem data = this.GetBlockData(x, y, z) as BlockTypeTerrainItem;
            if(data == null)
            {
                Debug.LogErrorFormat("Failed to get terrain item at possition {0} {1} {2}", x, y, z);
                return;
            }

            ChunkMeshData terrainItemMesh = null;
            if(data.TerrainItem == null)
            {
                data.TerrainItem = TerrainItemController.Current.GetTerrainItemByType(block.TerrainItemType);
                SetBlockData(x, y, z, data);
            }

            TerrainItem item = data.TerrainItem;
            // Every known category selects FlowersMesh. An unknown category is logged and leaves
            // terrainItemMesh null, so nothing is drawn.
            switch(item.TerrainItemCategory)
            {
                case TerrainItemCategories.Flower:
                {
                    terrainItemMesh = FlowersMesh;
                    break;
                }
                case TerrainItemCategories.Tree:
                {
                    terrainItemMesh = FlowersMesh;
                    break;
                }
                case TerrainItemCategories.Block:
                {
                    terrainItemMesh = FlowersMesh;
                    break;
                }
                case TerrainItemCategories.WallHangingItem:
                {
                    terrainItemMesh = FlowersMesh;
                    break;
                }
                case TerrainItemCategories.Village:
                {
                    terrainItemMesh = FlowersMesh;
                    break;
                }
                case TerrainItemCategories.Plant:
                {
                    terrainItemMesh = FlowersMesh;
                    break;
                }
                default:
                {
                    Debug.LogErrorFormat("Unknown terrain category: '{0}'", item.TerrainItemCategory);
                    break;
                }
            }

            if(terrainItemMesh == null)
            {
                return;
            }

            if(item.HasModel)
            {
                this.AddTerrainItemModelToMesh(block, item, terrainItemMesh, x, y, z);
            }
            else if(item.HasPattern)
            {
                // Flowers and trees skip the camera collision buffer and get ray collision
                // instead; other pattern categories also go into the camera buffer.
                bool addToCameraCollisionMesh = item.TerrainItemCategory != TerrainItemCategories.Flower &&
                                            item.TerrainItemCategory != TerrainItemCategories.Tree;
                this.AddTerrainItemPatternToMesh(block, data, item, terrainItemMesh, addToCameraCollisionMesh, x, y, z,
                                left, right, top, bottom, near, far);
            }
        }

        /// <summary>
        /// Draws one pattern cell. Block and Tree categories go through RenderBlock as a shaped
        /// block with the pattern entry's UVs and no neighbour chunks. Every other category is
        /// drawn as a full six-face cube, coloured with the cell's own light and rotated with the
        /// block.
        /// </summary>
        private void AddTerrainItemPatternToMesh(Block block, BlockTypeTerrainItem data, TerrainItem terrainItem, 
                                                    ChunkMeshData mesh, bool addToCameraCollisionMesh ,
                                                    int x, int y, int z,
                                                    Block left, Block right, Block top, Block bottom, Block near, Block far)
        {
            if(data.PatternItemIndex < 0)
            {
                return;
            }

            // The count check guards the Items lookup below: an index past the pattern's count is
            // logged and the cell is skipped.
            if(terrainItem.TerrainItemCategory == TerrainItemCategories.Block || // for doors
                terrainItem.TerrainItemCategory == TerrainItemCategories.Tree) // for tree / foliage pattern
            {
                if(terrainItem.Pattern.Items.Count <= data.PatternItemIndex)
                {
                    Debug.LogErrorFormat("terrainItem.Pattern.Items with count: '{0}' does not have data.PatternItemIndex: '{1}'",
                        terrainItem.Pattern.Items.Count, data.PatternItemIndex);
                    return;
                }

                // Neighbour chunks are null here, so the border faces of these cells use the rules
                // that apply when no neighbour chunk is known.
                this.RenderBlock(block, mesh, x, y, z, null, null, null, null,
                    terrainItem.Pattern.Items[data.PatternItemIndex].UVs, left, right, top, bottom, near, far,
                    addToCameraCollisionMesh);
            }
            else
            {
                int collisionMeshIndex = this.GetCollisionMeshIndexFromCoords(x, z);

                // Start counts are taken before appending, so RotateVerts turns exactly the
                // vertices this cell added to each buffer.
                long mainStart = mesh.Verts.Count;
                long camStart = this.CameraCollision.Verts.Count;
                long rayStart = this.RayCollision[collisionMeshIndex].Verts.Count;

                Vector3 center = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);
                BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                var rotation = block.Rotation.Axis;

                // Six faces and 24 vertices, with UVs and colours added in the same top, bottom,
                // left, right, near, far order so the three lists stay index-aligned.
                AddCubeVerticies(mesh.Verts, mesh.Indexes, x, y, z);
                AddCubeUVs(mesh.UVs, terrainItem.Pattern.Items[data.PatternItemIndex].UVs);
                AddCubeVertexColors(mesh, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor);

                if(block.Rotation.State != BlockRotationStates.UpUp)
                {
                    this.RotateVerts(mesh.Verts, mesh.Verts.Count - mainStart, center, rotation);
                }

                if(addToCameraCollisionMesh)
                {
                    this.AddCubeCollisionVerticies(x, y, z);
                    if (block.Rotation.State != BlockRotationStates.UpUp)
                    {
                        this.RotateVerts(this.CameraCollision.Verts, this.CameraCollision.Verts.Count - camStart, center, rotation);
                    }
                }
                else
                {
                    this.AddCubeRayCollisionVerticies(x, y, z);
                    if (block.Rotation.State != BlockRotationStates.UpUp)
                    {
                        this.RotateVerts(this.RayCollision[collisionMeshIndex].Verts, this.RayCollision[collisionMeshIndex].Verts.Count - rayStart, center, rotation);
                    }
                }
            }
        }

        /// <summary>
        /// Float coordinates are truncated first, so 7.5 counts as 7 and falls in the lower half.
        /// </summary>
        private int GetCollisionMeshIndexFromCoords(float x, float z)
        {
            return this.GetCollisionMeshIndexFromCoords((int)x, (int)z);
        }

        /// <summary>
        /// Picks a ray collision quadrant by comparing x and z with the midpoints 8 and 8. x &lt; 8
        /// and z &lt; 8 gives 0, x &lt; 8 and z &gt;= 8 gives 1, x &gt;= 8 and z &lt; 8 gives 2,
        /// and anything else gives 3; for example (3, 12) gives 1 and (8, 0) gives 2.
        /// </summary>
        private int GetCollisionMeshIndexFromCoords(int x, int z)
        {
            int midXPoint = ChunkSizeX / 2;
            int midZPoint = ChunkSizeZ / 2;

            if (x < midXPoint && z < midZPoint)
            {
                return 0;
            }
            else if (x < midXPoint && z >= midZPoint)
            {
                return 1;
            }
            else if (x >= midXPoint && z < midZPoint)
            {
                return 2;
            }
            else 
            {
                return 3;
            }
        }

        /// <summary>
        /// Copies a terrain item's prebuilt model into the mesh at this cell. Vertices are offset
        /// by the cell's corner, each vertex gets the block's light colour, and the new vertices
        /// are rotated about the cell centre unless the block is unrotated. The model's indexes are
        /// shifted by the vertex count taken before the copy, so a model index of 2 added after 100
        /// existing vertices is stored as 102.
        /// </summary>
        private void AddTerrainItemModelToMesh(Block block, TerrainItem terrainItem, 
                                                    ChunkMeshData mesh, int x, int y, int z)
        {
            int currentIndex = (int)mesh.Verts.Count;
            for(int index = 0; index < terrainItem.ChunkMeshData.Verts.Count; index++)
            {
                Vector3 vert = terrainItem.ChunkMeshData.Verts[index];
                mesh.Verts.Add(new Vector3(vert.x + x, vert.y + y, vert.z + z));
            }

            BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
            AddVertexColors(mesh, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, terrainItem.ChunkMeshData.Verts.Count);

            if(block.Rotation.State != BlockRotationStates.UpUp)
            {
                this.RotateVerts(mesh.Verts, mesh.Verts.Count - currentIndex, new Vector3(x + 0.5f, y + 0.5f, z + 0.5f), block.Rotation.Axis);
            }

            for(int index = 0; index < terrainItem.ChunkMeshData.Indexes.Count; index++)
            {
                mesh.Indexes.Add(currentIndex + terrainItem.ChunkMeshData.Indexes[index]);
            }

            // Collision for a model is a full unit cube in its quadrant's ray buffer; no camera
            // collision is added.
            AddCubeRayCollisionVerticies(x, y, z);

            mesh.UVs.AddRange(terrainItem.ChunkMeshData.UVs);
        }

        /// <summary>
        /// Appends all six faces of the unit cell at (x, y, z), each as four vertices followed by
        /// its two triangles.
        /// </summary>
        private void AddCubeVerticies(ReusableList<Vector3> verts, ReusableList<int> indexes, int x, int y, int z)
        {
            long vertCount = verts.Count;
            AddCubeTopVerticies(verts, x, y, z); //Top
            AddIndexes(indexes, vertCount);

            vertCount = verts.Count;
            AddCubeBottomVerticies(verts, x, y, z); //Bottom
            AddIndexes(indexes, vertCount);

            vertCount = verts.Count;
            AddCubeLeftVerticies(verts, x, y, z); //Left
            AddIndexes(indexes, vertCount);

            vertCount = verts.Count;
            AddCubeRightVerticies(verts, x, y, z); //Right
            AddIndexes(indexes, vertCount);

            vertCount = verts.Count;
            AddCubeNearVerticies(verts, x, y, z); //Near
            AddIndexes(indexes, vertCount);

            vertCount = verts.Count;
            AddCubeFarVerticies(verts, x, y, z); //Far
            AddIndexes(indexes, vertCount);
        }

        /// <summary>
        /// Face builders take the cell's minimum corner. height sets the vertical extent, width
        /// sets the x extent, and z always spans a full unit. The top face sits at y + height, so
        /// height 0.5 and width 1 at (2, 3, 4) give a quad at y = 3.5 covering x 2..3 and z 4..5.
        /// </summary>
        private void AddCubeTopVerticies(ReusableList<Vector3> verts, float x, float y, float z, float height = 1f, float width = 1f)
        {
            verts.Add4(new Vector3(x + 0, y + height, z + 0),
                       new Vector3(x + 0, y + height, z + 1),
                       new Vector3(x + width, y + height, z + 1),
                       new Vector3(x + width, y + height, z + 0));
        }

        /// <summary>
        /// The bottom face always lies at y; height is not used.
        /// </summary>
        private void AddCubeBottomVerticies(ReusableList<Vector3> verts, float x, float y, float z, float height = 1f, float width = 1f)
        {
            verts.Add4(new Vector3(x + 0, y + 0, z + 1),
                       new Vector3(x + 0, y + 0, z + 0),
                       new Vector3(x + width, y + 0, z + 0),
                       new Vector3(x + width, y + 0, z + 1));
        }

        /// <summary>
        /// The left face always lies at x; width is not used.
        /// </summary>
        private void AddCubeLeftVerticies(ReusableList<Vector3> verts, float x, float y, float z, float height = 1f, float width = 1f)
        {
            verts.Add4(new Vector3(x + 0, y + 0, z + 1),
                       new Vector3(x + 0, y + height, z + 1),
                       new Vector3(x + 0, y + height, z + 0),
                       new Vector3(x + 0, y + 0, z + 0));
        }

        /// <summary>
        /// The right face sits at x + width, so a width of 0.2 puts it 0.2 from the left face.
        /// </summary>
        private void AddCubeRightVerticies(ReusableList<Vector3> verts, float x, float y, float z, float height = 1f, float width = 1f)
        {
            verts.Add4(new Vector3(x + width, y + height, z + 1),
                       new Vector3(x + width, y + 0, z + 1),
                       new Vector3(x + width, y + 0, z + 0),
                       new Vector3(x + width, y + height, z + 0));
        }

        /// <summary>
        /// The near face lies at z, spanning width along x and height along y.
        /// </summary>
        private void AddCubeNearVerticies(ReusableList<Vector3> verts, float x, float y, float z, float height = 1f, float width = 1f)
        {
            verts.Add4(new Vector3(x, y, z + 0),
                       new Vector3(x, y + height, z + 0),
                       new Vector3(x + width, y + height, z + 0),
                       new Vector3(x + width, y, z + 0));
        }

        /// <summary>
        /// The far face lies at z + 1, and its corner order matches the Far UV order in AddCubeUVs.
        /// </summary>
        private void AddCubeFarVerticies(ReusableList<Vector3> verts, float x, float y, float z, float height = 1f, float width = 1f)
        {
            verts.Add4(new Vector3(x + 0, y + height, z + 1),
                       new Vector3(x + 0, y + 0, z + 1),
                       new Vector3(x + width, y + 0, z + 1),
                       new Vector3(x + width, y + height, z + 1));
        }

        /// <summary>
        /// Adds UVs for all six faces in the order AddCubeVerticies emits them. blockDetailUVs is
        /// indexed by the byte value of each CubeFaces entry.
        /// </summary>
        private void AddCubeUVs(ReusableList<Vector2> uvs, List<BlockPack.BlockDetailUV> blockDetailUVs)
        {
            //Top
            AddCubeUVs(uvs, blockDetailUVs, CubeFaces.Top);

            //Bottom
            AddCubeUVs(uvs, blockDetailUVs, CubeFaces.Bottom);

            //Left
            AddCubeUVs(uvs, blockDetailUVs, CubeFaces.Left);

            //Right
            AddCubeUVs(uvs,blockDetailUVs, CubeFaces.Right);

            //Near
            AddCubeUVs(uvs,blockDetailUVs, CubeFaces.Near);

            //Far
            AddCubeUVs(uvs,blockDetailUVs, CubeFaces.Far);
        }

        /// <summary>
        /// Far and Right list UV corners as top-left, bottom-left, bottom-right, top-right; the
        /// other faces list bottom-right, top-right, top-left, bottom-left. Each order matches the
        /// corner order of that face's vertex builder: the Far corners (0, h), (0, 0), (w, 0), (w,
        /// h) receive top-left, bottom-left, bottom-right, top-right.
        /// </summary>
        private void AddCubeUVs(ReusableList<Vector2> uvs, List<BlockPack.BlockDetailUV> blockDetailUVs, CubeFaces face)
        {
            if(face == CubeFaces.Far || face == CubeFaces.Right)
            {
                uvs.Add4(new Vector2(blockDetailUVs[(byte)face].TopLeft.x, blockDetailUVs[(byte)face].TopLeft.y),
                        new Vector2(blockDetailUVs[(byte)face].BottomLeft.x, blockDetailUVs[(byte)face].BottomLeft.y),
                        new Vector2(blockDetailUVs[(byte)face].BottomRight.x, blockDetailUVs[(byte)face].BottomRight.y),
                        new Vector2(blockDetailUVs[(byte)face].TopRight.x, blockDetailUVs[(byte)face].TopRight.y));
            }
            else
            {
                uvs.Add4(new Vector2(blockDetailUVs[(byte)face].BottomRight.x, blockDetailUVs[(byte)face].BottomRight.y),
                        new Vector2(blockDetailUVs[(byte)face].TopRight.x, blockDetailUVs[(byte)face].TopRight.y),
                        new Vector2(blockDetailUVs[(byte)face].TopLeft.x, blockDetailUVs[(byte)face].TopLeft.y),
                        new Vector2(blockDetailUVs[(byte)face].BottomLeft.x, blockDetailUVs[(byte)face].BottomLeft.y));
            }
        }

        /// <summary>
        /// Sends full-cube collision to the camera buffer.
        /// </summary>
        private void AddCubeCollisionVerticies(int x, int y, int z)
        {
            this.AddCubeCameraCollisionVerticies(x, y, z);
        }

        /// <summary>
        /// Adds a full unit cube to the ray buffer of this cell's quadrant.
        /// </summary>
        private void AddCubeRayCollisionVerticies(int x, int y, int z)
        {
            int index = this.GetCollisionMeshIndexFromCoords(x, z);
            this.AddCubeTopVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z);
            this.AddCubeBottomVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z);
            this.AddCubeLeftVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z);
            this.AddCubeRightVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z);
            this.AddCubeNearVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z);
            this.AddCubeFarVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z);
        }

        private void AddCubeCameraCollisionVerticies(int x, int y, int z)
        {
            this.AddCubeTopVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z);
            this.AddCubeBottomVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z);
            this.AddCubeLeftVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z);
            this.AddCubeRightVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z);
            this.AddCubeNearVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z);
            this.AddCubeFarVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z);
        }

        /// <summary>
        /// Camera collision face wrappers: each adds one face and its two triangles to
        /// CameraCollision.
        /// </summary>
        private void AddCubeTopCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeTopVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        /// <summary>
        /// The bottom and left wrappers pass height only, so width keeps its default of 1.
        /// </summary>
        private void AddCubeBottomCollisionVerticies(int x, int y, int z, float height = 1f)
        {
            this.AddCubeBottomVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height);
        }

        private void AddCubeLeftCollisionVerticies(int x, int y, int z, float height = 1f)
        {
            this.AddCubeLeftVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height);
        }

        private void AddCubeRightCollisionVerticies(float x, float y, float z, float height = 1f)
        {
            this.AddCubeRightVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height);
        }

        private void AddCubeNearCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeNearVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        private void AddCubeFarCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeFarVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        /// <summary>
        /// Ray collision face wrappers: each picks the quadrant from the float x and z, then adds
        /// one face and its triangles to that buffer.
        /// </summary>
        private void AddCubeTopRayCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            int index = this.GetCollisionMeshIndexFromCoords(x, z);
            this.AddCubeTopVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z, height, width);
        }

        private void AddCubeBottomRayCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            int index = this.GetCollisionMeshIndexFromCoords(x, z);
            this.AddCubeBottomVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z, height, width);
        }

        private void AddCubeLeftRayCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            int index = this.GetCollisionMeshIndexFromCoords(x, z);
            this.AddCubeLeftVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z, height, width);
        }

        private void AddCubeRightRayCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            int index = this.GetCollisionMeshIndexFromCoords(x, z);
            this.AddCubeRightVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z, height, width);
        }

        private void AddCubeNearRayCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            int index = this.GetCollisionMeshIndexFromCoords(x, z);
            this.AddCubeNearVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z, height, width);
        }

        private void AddCubeFarRayCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            int index = this.GetCollisionMeshIndexFromCoords(x, z);
            this.AddCubeFarVerticies(this.RayCollision[index].Verts, this.RayCollision[index].Indexes, x, y, z, height, width);
        }

        /// <summary>
        /// A second set of camera face wrappers, taking floats throughout; they add to the same
        /// CameraCollision buffer.
        /// </summary>
        private void AddCubeTopCameraCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeTopVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        private void AddCubeBottomCameraCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeBottomVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        private void AddCubeLeftCameraCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeLeftVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        private void AddCubeRightCameraCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeRightVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        private void AddCubeNearCameraCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeNearVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        private void AddCubeFarCameraCollisionVerticies(float x, float y, float z, float height = 1f, float width = 1f)
        {
            this.AddCubeFarVerticies(this.CameraCollision.Verts, this.CameraCollision.Indexes, x, y, z, height, width);
        }

        /// <summary>
        /// Overloads that take an index list record the vertex count first, add the face, then
        /// append the two triangles that reference it.
        /// </summary>
        private void AddCubeTopVerticies(ReusableList<Vector3> verts, ReusableList<int> indexes, float x, float y, float z, float height = 1f, float width = 1f)
        {
            long vertCount = verts.Count;
            AddCubeTopVerticies(verts, x, y, z, height, width); //Top
            AddIndexes(indexes, vertCount);
        }

        private void AddCubeBottomVerticies(ReusableList<Vector3> verts, ReusableList<int> indexes, float x, float y, float z, float height = 1f, float width = 1f)
        {
            long vertCount = verts.Count;
            AddCubeBottomVerticies(verts, x, y, z, height, width); //Bottom
            AddIndexes(indexes, vertCount);
        }

        private void AddCubeLeftVerticies(ReusableList<Vector3> verts, ReusableList<int> indexes, float x, float y, float z, float height = 1f, float width = 1f)
        {
            long vertCount = verts.Count;
            AddCubeLeftVerticies(verts, x, y, z, height, width); //Left
            AddIndexes(indexes, vertCount);
        }

        private void AddCubeRightVerticies(ReusableList<Vector3> verts, ReusableList<int> indexes, float x, float y, float z, float height = 1f, float width = 1f)
        {
            long vertCount = verts.Count;
            AddCubeRightVerticies(verts, x, y, z, height, width); //Right
            AddIndexes(indexes, vertCount);
        }

        private void AddCubeNearVerticies(ReusableList<Vector3> verts, ReusableList<int> indexes, float x, float y, float z, float height = 1f, float width = 1f)
        {
            long vertCount = verts.Count;
            AddCubeNearVerticies(verts, x, y, z, height, width); //Near
            AddIndexes(indexes, vertCount);
        }

        private void AddCubeFarVerticies(ReusableList<Vector3> verts, ReusableList<int> indexes, float x, float y, float z, float height = 1f, float width = 1f)
        {
            long vertCount = verts.Count;
            AddCubeFarVerticies(verts, x, y, z, height, width); //Far
            AddIndexes(indexes, vertCount);
        }

        #region Build Mesh Block


        /// <summary>
        /// Appends the geometry for one cell. A transparent cell at the water level gets a water
        /// quad, and empty cells stop there. Otherwise the six neighbours are read, terrain items
        /// take their own path, ground blocks fully enclosed by ground are skipped, and the rest
        /// are drawn with UVs from mining data or the block pack, overlaid by any per-face decals.
        /// </summary>
        private void UpdateMeshStructure(ChunkMeshData chunkMeshData, int x, int y, int z, 
            BlockBuildModes buildMode, Chunk leftChunk = null, Chunk rightChunk = null, Chunk nearChunk = null, Chunk farChunk = null)
        {
            lock (BlockLock)
            {
                Block block = GetBlockAtLocalPosition(x, y, z);

                // if we are at a y position close to sea level lets add some water
                if (y == WorldController.Current.WaterLevelYPos && block.IsBlockTransparent)
                {
                    RenderWaterBlock(x, z);
                }

                 if(block.BlockKey == Block.EmptyKey || block.IsBlockEmpty) // quicker on blocklock for some reason
                {
                    return; // exit here no point in continuing as we dont need to work out faces and we have the water rendered above
                }

                // 255 means nothing there.
                // we only want to work out if we are not surrounded by blocks - seen more faces on > 255 keys so 255 is empty slot for us
                Block blockLeft = (x <= 0) ? GetBlockAtPosition(x - 1, y, z, leftChunk, rightChunk, nearChunk, farChunk) : Blocks[x - 1, y, z];
                // Interior cells read their neighbours straight from Blocks; only cells on a
                // border go through GetBlockAtPosition, which gives Block.Unknown when no
                // neighbour chunk is available.
                Block blockRight = (x >= ChunkSizeX - 1) ? GetBlockAtPosition(x + 1, y, z, leftChunk, rightChunk, nearChunk, farChunk) : Blocks[x + 1, y, z];
                Block blockTop = (y >= ChunkSizeY - 1) ? GetBlockAtPosition(x, y + 1, z, leftChunk, rightChunk, nearChunk, farChunk) : Blocks[x, y + 1, z];
                Block blockBottom = (y <= 0) ? GetBlockAtPosition(x, y - 1, z, leftChunk, rightChunk, nearChunk, farChunk) : Blocks[x, y - 1, z];
                Block blockNear = (z <= 0) ? GetBlockAtPosition(x, y, z - 1, leftChunk, rightChunk, nearChunk, farChunk) : Blocks[x, y, z - 1];
                Block blockFar = (z >= ChunkSizeZ - 1) ? GetBlockAtPosition(x, y, z + 1, leftChunk, rightChunk, nearChunk, farChunk) : Blocks[x, y, z + 1];

                // Terrain items return before the enclosed-block test, so they are sent to
                // AddBlockAsTerrainItemToMesh even when surrounded.
                if (block.BlockType == BlockTypes.TerrainItem)//if this is a terrain item just try to add it to the mesh
                {
                    this.AddBlockAsTerrainItemToMesh(block, x, y, z, blockLeft, blockRight, blockTop, blockBottom, blockNear, blockFar);
                    return;
                } 
                else if (blockLeft.BlockKey != Block.EmptyKey && !blockLeft.IsBlockEmpty && blockLeft.BlockType == BlockTypes.Ground && //look for a block to the left
                    blockRight.BlockKey != Block.EmptyKey && !blockRight.IsBlockEmpty && blockRight.BlockType == BlockTypes.Ground && //look for a block to the right
                    blockTop.BlockKey != Block.EmptyKey && !blockTop.IsBlockEmpty && blockTop.BlockType == BlockTypes.Ground && //look for a block directly above us
                    blockBottom.BlockKey != Block.EmptyKey && !blockBottom.IsBlockEmpty && blockBottom.BlockType == BlockTypes.Ground && //look for a block directly below us
                    blockNear.BlockKey != Block.EmptyKey && !blockNear.IsBlockEmpty && blockNear.BlockType == BlockTypes.Ground && //look for a block towards us
                    blockFar.BlockKey != Block.EmptyKey && !blockFar.IsBlockEmpty && blockFar.BlockType == BlockTypes.Ground) //look for a block away from us
                {
                    return; // all blocks found to be solid no need to Render()
                }

                List<BlockPack.BlockDetailUV> blockDetailUVs = null;
                // Mined material UVs come from the block's BlockTypeMiningMaterial. Without that
                // object or its current UVs, the cell is logged and not drawn.
                if(block.BlockType == BlockTypes.MinedMaterial)
                {
                    var data = this.GetBlockData(x, y, z) as BlockTypeMiningMaterial;
                    blockDetailUVs = data == null ? null : data.GetCurrentUVs();
                    if(blockDetailUVs == null)
                    {
                        Debug.LogFormat("Could not find BlockTypeMiningMaterial or its material for block at {0}:{1}:{2}", x, y, z);
                        return;
                    }
                }
                else
                {
                    blockDetailUVs = BlockPackController.Current.GetBlockByKey(block.BlockKey).UVs; // get the block info from the block pack
                }

                // Decals change UVs per face without touching the block pack. The list is
                // deep-copied with CreateCopy, each overridden face gets the stored tile indexes,
                // and ApplyTileIndex recomputes its UVs against the default pack's tile grid.
                if (block.BlockDecalData != null)
                {
                    var blockPack = BlockPackController.Current.Packs[BlockPackController.Current.DefaultBlockPackIndex];

                    var newUVCopy = new List<BlockPack.BlockDetailUV>();
                    foreach(var uv in blockDetailUVs)
                    {
                        newUVCopy.Add(uv.CreateCopy());
                    }

                    foreach(var kvp in block.BlockDecalData.FaceOverrideDetails)
                    {
                        var newUVFace = newUVCopy[(byte)kvp.Key];
                        newUVFace.TileIndexX = kvp.Value.TileIndexX;
                        newUVFace.TileIndexY = kvp.Value.TileIndexY;
                        newUVFace.ApplyTileIndex(blockPack.WidthInTiles, blockPack.HeightInTiles);
                    }
                    blockDetailUVs = newUVCopy;
                }

                RenderBlock(block, chunkMeshData, x, y, z, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, blockLeft, blockRight, blockTop, blockBottom, blockNear, blockFar);
            }
        }

        /// <summary>
        /// Adds one flat water quad at y + 1 of the water level over column (x, z), with UVs
        /// running 0..1 across the cell.
        /// </summary>
        private void RenderWaterBlock(int x, int z)
        {
            int y = WorldController.Current.WaterLevelYPos;

            int currentIndex = (int)WaterMesh.Verts.Count;
            WaterMesh.Verts.Add(new Vector3(x, y + 1, z));
            WaterMesh.Verts.Add(new Vector3(x, y + 1, z + 1));
            WaterMesh.Verts.Add(new Vector3(x + 1, y + 1, z + 1));
            WaterMesh.Verts.Add(new Vector3(x + 1, y + 1, z));
            WaterMesh.UVs.Add(new Vector2(0, 0));
            WaterMesh.UVs.Add(new Vector2(0, 1));
            WaterMesh.UVs.Add(new Vector2(1, 1));
            WaterMesh.UVs.Add(new Vector2(1, 0));

            AddIndexes(WaterMesh.Indexes, currentIndex);
        }

        /// <summary>
        /// Dispatches on BlockShape. Box shapes call RenderBlockAsBlockShape with height x width:
        /// Block 1 x 1, BlockHalf 1 x 0.5, BlockThin 1 x 0.2, Half 0.5 x 1, HalfHalf 0.5 x 0.5,
        /// HalfThin 0.5 x 0.2, Flat 0.2 x 1, FlatHalf 0.2 x 0.5, FlatThin 0.2 x 0.2. Slopes call
        /// RenderBlockAsSlopeHighShape with height 1, 0.5 or 0.2 for High, Mid and Low, and width
        /// 1, 0.5 or 0.2 for plain, Half and Thin.
        /// </summary>
        private void RenderBlock(Block block, ChunkMeshData mesh, int x, int y, int z, 
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh = true)
        {
            switch (block.BlockShape)
            {
                case BlockShapes.Block:
                    RenderBlockAsBlockShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh, 1f, 1f);
                    break;
                case BlockShapes.BlockHalf:
                    RenderBlockAsBlockHalfShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                    break;
                case BlockShapes.BlockThin:
                    RenderBlockAsBlockThinShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                    break;
                case BlockShapes.Stair2:
                {
                    // Stairs and slopes are coloured with the block's own light data, or with a
                    // new BlockLightData when it has none. Box shapes instead use each neighbour's
                    // light, face by face.
                    BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                    RenderBlockAsStair2Shape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                }
                    break;
                case BlockShapes.SlopeHigh:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeHighShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, 
                                                    leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                    
                case BlockShapes.SlopeHighHalf:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeHighHalfShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor,
                                                         leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                    
                case BlockShapes.SlopeHighThin:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeHighThinShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor,
                                                         leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                case BlockShapes.SlopeMid:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeMidShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor,
                                                     leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                case BlockShapes.SlopeMidHalf:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeMidHalfShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor,
                                                    leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                case BlockShapes.SlopeMidThin:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeMidThinShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor,
                                                    leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                case BlockShapes.SlopeLow:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeLowShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor,
                                                    leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                case BlockShapes.SlopeLowHalf:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeLowHalfShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor,
                                                        leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                case BlockShapes.SlopeLowThin:
                    {
                        BlockLightData lightData = block.BlockLightData != null ? block.BlockLightData : new BlockLightData();
                        RenderBlockAsSlopeLowThinShape(mesh, x, y, z, block.Rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor,
                                                        leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                        break;
                    }
                case BlockShapes.Flat:
                    RenderBlockAsFlatShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                    break;
                case BlockShapes.FlatHalf:
                    RenderBlockAsFlatHalfShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                    break;
                case BlockShapes.FlatThin:
                    RenderBlockAsFlatThinShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                    break;
                case BlockShapes.Half:
                    RenderBlockAsHalfShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                    break;
                case BlockShapes.HalfHalf:
                    RenderBlockAsHalfHalfShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                    break;
                case BlockShapes.HalfThin:
                    RenderBlockAsHalfThinShape(mesh, x, y, z, block.Rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh);
                    break;
                // An unknown shape is logged and the cell draws nothing.
                default:
                    Debug.LogErrorFormat("Unknown block shape: '{0}'", block.BlockShape);
                    break;
            }
        }

        private void RenderBlockAsBlockHalfShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsBlockShape(mesh, x, y, z, rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh, 1f, 0.5f);
        }

        private void RenderBlockAsBlockThinShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsBlockShape(mesh, x, y, z, rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh, 1f, 0.2f);
        }

        /// <summary>
        /// Draws a two-step stair. Each face slot is mapped through the rotation and drawn when
        /// that rotated face is the top, when the neighbour on that side is not a full Block shape,
        /// or when the neighbour is transparent and lies inside the chunk or matches a transparent
        /// cell in the neighbour chunk. At a border with no neighbour chunk, the face is drawn only
        /// when the block above is transparent.
        /// </summary>
        private void RenderBlockAsStair2Shape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            Vector3 center = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);

            //if this side is not visible dont bother adding it...
            if (top.BlockShape != BlockShapes.Block || (top.IsBlockTransparent && y < ChunkSizeY - 1))
            {
                RenderBlockStairSide(rotation.Top, center, rotation, lightLevel, lightLevelFromLight, lightColor, x, y, z, mesh, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (rotation.Bottom == CubeFaces.Top || bottom.BlockShape != BlockShapes.Block || (bottom.IsBlockTransparent && y > 0))
            {
                RenderBlockStairSide(rotation.Bottom, center, rotation, lightLevel, lightLevelFromLight, lightColor, x, y, z, mesh, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (rotation.Left == CubeFaces.Top || left.BlockShape != BlockShapes.Block || ((left.IsBlockTransparent &&
                (x > 0 || (x == 0 && leftChunk != null && leftChunk.GetBlockAtLocalPosition(ChunkSizeX - 1, y, z).IsBlockTransparent))) ||
                (x == 0 && leftChunk == null && top.IsBlockTransparent)))
            {
                RenderBlockStairSide(rotation.Left, center, rotation, lightLevel, lightLevelFromLight, lightColor, x, y, z, mesh, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (rotation.Right == CubeFaces.Top || right.BlockShape != BlockShapes.Block || ((right.IsBlockTransparent &&
                (x < ChunkSizeX - 1 || (x == ChunkSizeX - 1 && rightChunk != null && rightChunk.GetBlockAtLocalPosition(0, y, z).IsBlockTransparent))) ||
                (x == ChunkSizeX - 1 && rightChunk == null && top.IsBlockTransparent)))
            {
                RenderBlockStairSide(rotation.Right, center, rotation, lightLevel, lightLevelFromLight, lightColor, x, y, z, mesh, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (rotation.Near == CubeFaces.Top || near.BlockShape != BlockShapes.Block || ((near.IsBlockTransparent &&
                (z > 0 || (z == 0 && nearChunk != null && nearChunk.GetBlockAtLocalPosition(x, y, ChunkSizeZ - 1).IsBlockTransparent))) ||
                (z == 0 && nearChunk == null && top.IsBlockTransparent)))
            {
                RenderBlockStairSide(rotation.Near, center, rotation, lightLevel, lightLevelFromLight, lightColor, x, y, z, mesh, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (rotation.Far == CubeFaces.Top || far.BlockShape != BlockShapes.Block || ((far.IsBlockTransparent &&
                (z < ChunkSizeZ - 1 || (z == ChunkSizeZ - 1 && farChunk != null && farChunk.GetBlockAtLocalPosition(x, y, 0).IsBlockTransparent))) ||
                (z == ChunkSizeZ - 1 && farChunk == null && top.IsBlockTransparent)))
            {
                RenderBlockStairSide(rotation.Far, center, rotation, lightLevel, lightLevelFromLight, lightColor, x, y, z, mesh, blockDetailUVs, addToCameraCollisionMesh);
            }
        }

        /// <summary>
        /// Builds one stair face, then rotates what was added to the render, camera and ray buffers
        /// about the cell centre. Each quad is followed by its UVs, indexes and four colours, so
        /// the render lists stay aligned.
        /// </summary>
        private void RenderBlockStairSide(CubeFaces side, Vector3 centerPos, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            int x, int y, int z, ChunkMeshData mesh, List<BlockPack.BlockDetailUV> blockDetailUVs, bool addToCameraCollisionMesh)
        {
            int gridIndex = GetCollisionMeshIndexFromCoords(x, z);

            long bstart = mesh.Verts.Count;
            long cstart = CameraCollision.Verts.Count;
            long rstart = RayCollision[gridIndex].Verts.Count;

            if (side == CubeFaces.Top) //Top
            {
                //first part // quarter full block height - we re-use code cos we have no spare time! lol
                long vertCount = mesh.Verts.Count;
                // The top is three quads: a tread at full height over x..x+0.5, a riser facing +x
                // at x + 0.5 from y + 0.5 to y + 1, and a lower tread at y + 0.5 over x+0.5..x+1.
                // The riser is the right face of a unit that starts at x - 0.5, so it lands at x +
                // 0.5.
                AddCubeTopVerticies(mesh.Verts, x, y, z, height: 1f, width: 0.5f);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Top);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeTopCameraCollisionVerticies(x, y, z, 1f, 0.5f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

                //second part
                vertCount = mesh.Verts.Count;
                AddCubeRightVerticies(mesh.Verts, x - 0.5f, y + 0.5f, z, 0.5f, 1f);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Right);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeRightCameraCollisionVerticies(x - 0.5f, y + 0.5f, z, 0.5f, 1f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

                //third part
                vertCount = mesh.Verts.Count;
                AddCubeTopVerticies(mesh.Verts, x + 0.5f, y - 0.5f, z, 1f, 0.5f);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Top);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeTopCameraCollisionVerticies(x + 0.5f, y - 0.5f, z, 1f, 0.5f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

                // Ray collision keeps a flat full-height top rather than the step.
                AddCubeTopRayCollisionVerticies(x, y, z, 1f, 1f);
            }
            else if (side == CubeFaces.Bottom) //Bottom
            {
                // The bottom and left faces are full unit faces.
                int vertCount = (int)mesh.Verts.Count;
                AddCubeBottomVerticies(mesh.Verts, x, y, z);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Bottom);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeBottomCollisionVerticies(x, y, z, 1f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);
            }
            else if (side == CubeFaces.Left) //Left
            {
                int vertCount = (int)mesh.Verts.Count;
                AddCubeLeftVerticies(mesh.Verts, x, y, z);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Left);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeLeftCollisionVerticies(x, y, z, 1f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);
            }
            else if (side == CubeFaces.Right) //Right
            {
                // The right face is half height, from y to y + 0.5, meeting the lower tread.
                int vertCount = (int)mesh.Verts.Count;
                //expanded add cube right collision to allow for pixel perfect grass top to step sides
                AddCubeRightVerticies(mesh.Verts, x, y, z, height: 0.5f, width: 1f);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Right);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeRightCollisionVerticies(x, y, z, 0.5f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

                AddCubeRightRayCollisionVerticies(x, y, z, 1f, 1f);
            }
            else if (side == CubeFaces.Near) //Near
            {
                // The near and far faces are L-shaped: a full-height, half-width quad over
                // x..x+0.5 plus a half-height quad over x+0.5..x+1.
                int vertCount = (int)mesh.Verts.Count;

                //first part // quarter full block height - we re-use code cos we have no spare time! lol
                AddCubeNearVerticies(mesh.Verts, x, y, z, height: 1f, width: 0.5f);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Near);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeNearCameraCollisionVerticies(x, y, z, 1, 0.5f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

                //second part
                vertCount = (int)mesh.Verts.Count;
                AddCubeNearVerticies(mesh.Verts, x + 0.5f, y, z, height: 0.5f, width: 0.5f);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Near);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeNearCameraCollisionVerticies(x + 0.5f, y, z, 0.5f, 0.5f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

                AddCubeNearRayCollisionVerticies(x, y, z, 1f, 1f);
            }
            else if (side == CubeFaces.Far) //Far
            {
                int vertCount = (int)mesh.Verts.Count;

                //first part // quarter full block height - we re-use code cos we have no spare time! lol
                AddCubeFarVerticies(mesh.Verts, x, y, z, height: 1f, width: 0.5f);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Far);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeFarCameraCollisionVerticies(x, y, z, 1f, 0.5f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

                //second part
                vertCount = (int)mesh.Verts.Count;
                AddCubeFarVerticies(mesh.Verts, x + 0.5f, y, z, height: 0.5f, width: 0.5f);
                AddCubeUVs(mesh.UVs, blockDetailUVs, CubeFaces.Far);
                AddIndexes(mesh.Indexes, vertCount);

                if (addToCameraCollisionMesh)
                {
                    AddCubeFarCameraCollisionVerticies(x + 0.5f, y, z, 0.5f, 0.5f);
                }

                AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

                AddCubeFarRayCollisionVerticies(x, y, z, 1f, 1f);
            }

            // The three start counts taken at the top let each buffer rotate only the vertices
            // this face added.
            if (rotation.State != BlockRotationStates.UpUp)
            {
                RotateVerts(mesh.Verts.Count - bstart, centerPos, rotation.Axis, mesh);
                RotateVerts(CameraCollision.Verts, CameraCollision.Verts.Count - cstart, centerPos, rotation.Axis);
                RotateVerts(RayCollision[gridIndex].Verts, RayCollision[gridIndex].Verts.Count - rstart, centerPos, rotation.Axis);
            }
        }

        /// <summary>
        /// Draws a slope of the given height and width. Faces are culled like the stair's, except
        /// that only the bottom test also draws when the rotated bottom is the top face.
        /// </summary>
        private void RenderBlockAsSlopeHighShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh,
            float blockHeight = 1, float blockWidth = 1)
        {
            Vector3 center = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);

            if (top.BlockShape != BlockShapes.Block || (top.IsBlockTransparent && y < ChunkSizeY - 1))
            {
                RenderBlockSlopeSide(rotation.Top, center, rotation, lightLevel, lightLevelFromLight, lightColor,
                                     x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (rotation.Bottom == CubeFaces.Top || bottom.BlockShape != BlockShapes.Block || (bottom.IsBlockTransparent && y > 0))
            {
                RenderBlockSlopeSide(rotation.Bottom, center, rotation, lightLevel, lightLevelFromLight, lightColor,
                                     x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (left.BlockShape != BlockShapes.Block || ((left.IsBlockTransparent &&
                (x > 0 || (x == 0 && leftChunk != null && leftChunk.GetBlockAtLocalPosition(ChunkSizeX - 1, y, z).IsBlockTransparent))) ||
                (x == 0 && leftChunk == null && top.IsBlockTransparent)))
            {
                RenderBlockSlopeSide(rotation.Left, center, rotation, lightLevel, lightLevelFromLight, lightColor,
                                     x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (right.BlockShape != BlockShapes.Block || ((right.IsBlockTransparent &&
                (x < ChunkSizeX - 1 || (x == ChunkSizeX - 1 && rightChunk != null && rightChunk.GetBlockAtLocalPosition(0, y, z).IsBlockTransparent))) ||
                (x == ChunkSizeX - 1 && rightChunk == null && top.IsBlockTransparent)))
            {
                RenderBlockSlopeSide(rotation.Right, center, rotation, lightLevel, lightLevelFromLight, lightColor,
                                     x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (near.BlockShape != BlockShapes.Block || ((near.IsBlockTransparent &&
                (z > 0 || (z == 0 && nearChunk != null && nearChunk.GetBlockAtLocalPosition(x, y, ChunkSizeZ - 1).IsBlockTransparent))) ||
                (z == 0 && nearChunk == null && top.IsBlockTransparent)))
            {
                RenderBlockSlopeSide(rotation.Near, center, rotation, lightLevel, lightLevelFromLight, lightColor,
                                     x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if (far.BlockShape != BlockShapes.Block || ((far.IsBlockTransparent &&
                (z < ChunkSizeZ - 1 || (z == ChunkSizeZ - 1 && farChunk != null && farChunk.GetBlockAtLocalPosition(x, y, 0).IsBlockTransparent))) ||
                (z == ChunkSizeZ - 1 && farChunk == null && top.IsBlockTransparent)))
            {
                RenderBlockSlopeSide(rotation.Far, center, rotation, lightLevel, lightLevelFromLight, lightColor,
                                     x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }
        }

        /// <summary>
        /// Builds one slope face and rotates the new vertices in all three buffers about the cell
        /// centre.
        /// </summary>
        private void RenderBlockSlopeSide(CubeFaces side, Vector3 centerPos, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            int x, int y, int z, ChunkMeshData mesh,
            float blockHeight, float blockWidth, List<BlockPack.BlockDetailUV> blockDetailUVs, bool addToCameraCollisionMesh)
        {
            int gridIndex = GetCollisionMeshIndexFromCoords(x, z);

            int vertCount = (int)mesh.Verts.Count;

            long bstart = mesh.Verts.Count;
            long cstart = CameraCollision.Verts.Count;
            long rstart = RayCollision[gridIndex].Verts.Count;

            if (side == CubeFaces.Top) //Top
            {
                // The top is a ramp from y + height along the x edge of the cell down to y at x +
                // width. With height 1 and width 1 at the origin, its corners are (0,1,0),
                // (0,1,1), (1,0,1) and (1,0,0).
                Vector3 v0 = new Vector3(x + 0, y + blockHeight, z + 0);
                Vector3 v1 = new Vector3(x + 0, y + blockHeight, z + 1);
                Vector3 v2 = new Vector3(x + blockWidth, y + 0, z + 1);
                Vector3 v3 = new Vector3(x + blockWidth, y + 0, z + 0);

                mesh.Verts.Add(v0);
                mesh.Verts.Add(v1);
                mesh.Verts.Add(v2);
                mesh.Verts.Add(v3);

                // Ray collision uses a flat top at y + blockHeight instead of the ramp;
                // blockHeight goes in as the height argument.
                AddCubeTopRayCollisionVerticies(x, y, z, blockHeight);

                if (addToCameraCollisionMesh)
                {
                    CameraCollision.Verts.Add(v0);
                    CameraCollision.Verts.Add(v1);
                    CameraCollision.Verts.Add(v2);
                    CameraCollision.Verts.Add(v3);

                    // The camera buffer gets the same four ramp corners, with two triangles
                    // starting at cstart.
                    AddIndexes(CameraCollision.Indexes, cstart);
                }
            }
            else if (side == CubeFaces.Bottom) //Bottom
            {
                AddCubeBottomVerticies(mesh.Verts, x, y, z, blockHeight, blockWidth);


                if (addToCameraCollisionMesh)
                {
                    AddCubeBottomCollisionVerticies(x, y, z, blockHeight);
                }
            }
            else if (side == CubeFaces.Left) //Left
            {
                AddCubeLeftVerticies(mesh.Verts, x, y, z, blockHeight, blockWidth);


                if (addToCameraCollisionMesh)
                {
                    AddCubeLeftCollisionVerticies(x, y, z, blockHeight);
                }
            }
            else if (side == CubeFaces.Right) //Right
            {
                // The right face adds no render vertices, so it gets no UVs, indexes or colours
                // below. Only a ray collision face is added, and only when
                // addToCameraCollisionMesh is true.
                if (addToCameraCollisionMesh)
                {
                    AddCubeRightRayCollisionVerticies(x, y, z, blockHeight, 1f);
                }
            }
            else if (side == CubeFaces.Near) //Near
            {
                // The near and far sides are triangles stored as quads: the fourth corner repeats
                // the third, so the second triangle from AddIndexes has no area.
                mesh.Verts.Add(new Vector3(x + 0, y + 0, z + 0));
                mesh.Verts.Add(new Vector3(x + 0, y + blockHeight, z + 0));
                mesh.Verts.Add(new Vector3(x + blockWidth, y + 0, z + 0));
                mesh.Verts.Add(new Vector3(x + blockWidth, y + 0, z + 0));


                if (addToCameraCollisionMesh)
                {
                    AddCubeNearCollisionVerticies(x, y, z, blockHeight);
                }
            }
            else if (side == CubeFaces.Far) //Far
            {
                mesh.Verts.Add(new Vector3(x + 0, y + blockHeight, z + 1));
                mesh.Verts.Add(new Vector3(x + 0, y + 0, z + 1));
                mesh.Verts.Add(new Vector3(x + blockWidth, y + 0, z + 1));
                mesh.Verts.Add(new Vector3(x + blockWidth, y + 0, z + 1));


                if (addToCameraCollisionMesh)
                {
                    AddCubeFarCollisionVerticies(x, y, z, blockHeight);
                }
            }

            if (side != CubeFaces.Right)
            {
                AddCubeUVs(mesh.UVs, blockDetailUVs, side);
                AddIndexes(mesh.Indexes, vertCount);
            }

            // One colour per vertex this face added: 4 for most faces, 0 for the right face.
            AddVertexColors(mesh, lightLevel, lightLevelFromLight, lightColor, mesh.Verts.Count - vertCount);

            if (rotation.State != BlockRotationStates.UpUp)
            {
                RotateVerts(mesh.Verts.Count - bstart, centerPos, rotation.Axis, mesh);
                RotateVerts(CameraCollision.Verts, CameraCollision.Verts.Count - cstart, centerPos, rotation.Axis); 
                RotateVerts(RayCollision[gridIndex].Verts, RayCollision[gridIndex].Verts.Count - rstart, centerPos, rotation.Axis);
            }
        }

        private void RenderBlockAsSlopeHighHalfShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsSlopeHighShape(mesh, x, y, z, rotation, lightLevel, lightLevelFromLight, lightColor,
                leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                1f, 0.5f);
        }

        private void RenderBlockAsSlopeHighThinShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsSlopeHighShape(mesh, x, y, z, rotation, lightLevel, lightLevelFromLight, lightColor,
                leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                1f, 0.2f);
        }

        private void RenderBlockAsSlopeMidShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsSlopeHighShape(mesh, x, y, z, rotation, lightLevel, lightLevelFromLight, lightColor,
                leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.5f, 1f);
        }

        private void RenderBlockAsSlopeMidHalfShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsSlopeHighShape(mesh, x, y, z, rotation, lightLevel, lightLevelFromLight, lightColor,
                leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.5f, 0.5f);
        }

        private void RenderBlockAsSlopeMidThinShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsSlopeHighShape(mesh, x, y, z, rotation, lightLevel, lightLevelFromLight, lightColor,
                leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.5f, 0.2f);
        }

        private void RenderBlockAsSlopeLowShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsSlopeHighShape(mesh, x, y, z, rotation, lightLevel, lightLevelFromLight, lightColor,
                leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.2f, 1f);
        }

        private void RenderBlockAsSlopeLowHalfShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsSlopeHighShape(mesh, x, y, z, rotation, lightLevel, lightLevelFromLight, lightColor,
                leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.2f, 0.5f);
        }

        private void RenderBlockAsSlopeLowThinShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsSlopeHighShape(mesh, x, y, z, rotation, lightLevel, lightLevelFromLight, lightColor,
                leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.2f, 0.2f);
        }

        private void RenderBlockAsFlatShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsBlockShape(mesh, x, y, z, rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.2f, 1f);
        }

        private void RenderBlockAsFlatHalfShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsBlockShape(mesh, x, y, z, rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.2f, 0.5f);
        }

        private void RenderBlockAsFlatThinShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsBlockShape(mesh, x, y, z, rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.2f, 0.2f);
        }

        private void RenderBlockAsHalfShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsBlockShape(mesh, x, y, z, rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.5f, 1f);
        }

        private void RenderBlockAsHalfHalfShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
            RenderBlockAsBlockShape(mesh, x, y, z, rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
                0.5f, 0.5f);
        }

        private void RenderBlockAsHalfThinShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh)
        {
           RenderBlockAsBlockShape(mesh, x, y, z, rotation, leftChunk, rightChunk, nearChunk, farChunk, blockDetailUVs, left, right, top, bottom, near, far, addToCameraCollisionMesh,
               0.5f, 0.2f);
        }

        /// <summary>
        /// Draws a box-shaped block of the given height and width, culling faces that neighbours
        /// hide. An unrotated block smaller than a full cell draws all six faces. Otherwise a face
        /// is drawn when the neighbour is not a full Block shape, or when it is transparent and
        /// either inside the chunk or matched by a transparent or non-Block cell in the neighbour
        /// chunk; with no neighbour chunk, a border face follows the LowestColumnPositions rule
        /// below.
        /// </summary>
        private void RenderBlockAsBlockShape(ChunkMeshData mesh, int x, int y, int z, RotatedCubeFaceSelector rotation,
            Chunk leftChunk, Chunk rightChunk, Chunk nearChunk, Chunk farChunk, List<BlockPack.BlockDetailUV> blockDetailUVs,
            Block left, Block right, Block top, Block bottom, Block near, Block far, bool addToCameraCollisionMesh,
            float blockHeight = 1, float blockWidth = 1)
        {
            Vector3 center = new Vector3(x + 0.5f, y + 0.5f, z + 0.5f);
            // maxChunkSize is 16 with the current sizes. With no neighbour chunk, a border face is
            // drawn when y >= LowestColumnPositions[x][z] - 16 or the block above is transparent;
            // with a lowest position of 40, border faces from y = 24 upwards are drawn.
            var maxChunkSize = Math.Max(ChunkSizeX, ChunkSizeZ);

            // At y = 127 a transparent block above does not cause the top face to be drawn, and at
            // y = 0 the same holds for the bottom face.
            if ((rotation.Top == CubeFaces.Top && (blockHeight < 1f || blockWidth < 1f)) || top.BlockShape != BlockShapes.Block || (top.IsBlockTransparent && y < ChunkSizeY - 1))
            {
                // Each face takes its colour from the light on the neighbour cell it faces, or
                // from a new BlockLightData when that cell has none.
                BlockLightData lightData = top.BlockLightData != null ? top.BlockLightData : new BlockLightData();
                RenderBlockSide(rotation.Top, center, rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if ((rotation.Top == CubeFaces.Top && (blockHeight < 1f || blockWidth < 1f)) || bottom.BlockShape != BlockShapes.Block || (bottom.IsBlockTransparent && y > 0))
            {
                BlockLightData lightData = bottom.BlockLightData != null ? bottom.BlockLightData : new BlockLightData();
                RenderBlockSide(rotation.Bottom, center, rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if ((rotation.Top == CubeFaces.Top && (blockHeight < 1f || blockWidth < 1f)) || left.BlockShape != BlockShapes.Block || ((left.IsBlockTransparent &&
                (x > 0 ||
                    (x == 0 &&
                     leftChunk != null &&
                     (leftChunk.GetBlockAtLocalPosition(ChunkSizeX - 1, y, z).IsBlockTransparent ||
                      leftChunk.GetBlockAtLocalPosition(ChunkSizeX - 1, y, z).BlockShape != BlockShapes.Block)))) ||
                (x == 0 && leftChunk == null && (y >= LowestColumnPositions[x][z] - maxChunkSize || top.IsBlockTransparent))))
            {
                BlockLightData lightData = left.BlockLightData != null ? left.BlockLightData : new BlockLightData();
                RenderBlockSide(rotation.Left, center, rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if ((rotation.Top == CubeFaces.Top && (blockHeight < 1f || blockWidth < 1f)) || right.BlockShape != BlockShapes.Block || ((right.IsBlockTransparent &&
                (x < ChunkSizeX - 1 ||
                    (x == ChunkSizeX - 1 &&
                     rightChunk != null &&
                     (rightChunk.GetBlockAtLocalPosition(0, y, z).IsBlockTransparent ||
                      rightChunk.GetBlockAtLocalPosition(0, y, z).BlockShape != BlockShapes.Block)))) ||
                (x == ChunkSizeX - 1 && rightChunk == null && (y >= LowestColumnPositions[x][z] - maxChunkSize || top.IsBlockTransparent))))
            {
                BlockLightData lightData = right.BlockLightData != null ? right.BlockLightData : new BlockLightData();
                RenderBlockSide(rotation.Right, center, rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if ((rotation.Top == CubeFaces.Top && (blockHeight < 1f || blockWidth < 1f)) || near.BlockShape != BlockShapes.Block || ((near.IsBlockTransparent &&
                (z > 0 ||
                    (z == 0 &&
                     nearChunk != null &&
                     (nearChunk.GetBlockAtLocalPosition(x, y, ChunkSizeZ - 1).IsBlockTransparent ||
                      nearChunk.GetBlockAtLocalPosition(x, y, ChunkSizeZ - 1).BlockShape != BlockShapes.Block)))) ||
                (z == 0 && nearChunk == null && (y >= LowestColumnPositions[x][z] - maxChunkSize || top.IsBlockTransparent))))
            {
                BlockLightData lightData = near.BlockLightData != null ? near.BlockLightData : new BlockLightData();
                RenderBlockSide(rotation.Near, center, rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }

            if ((rotation.Top == CubeFaces.Top && (blockHeight < 1f || blockWidth < 1f)) || far.BlockShape != BlockShapes.Block || ((far.IsBlockTransparent &&
                (z < ChunkSizeZ - 1 ||
                    (z == ChunkSizeZ - 1 &&
                     farChunk != null &&
                     (farChunk.GetBlockAtLocalPosition(x, y, 0).IsBlockTransparent ||
                      farChunk.GetBlockAtLocalPosition(x, y, 0).BlockShape != BlockShapes.Block)))) ||
                (z == ChunkSizeZ - 1 && farChunk == null && (y >= LowestColumnPositions[x][z] - maxChunkSize || top.IsBlockTransparent))))
            {
                BlockLightData lightData = far.BlockLightData != null ? far.BlockLightData : new BlockLightData();
                RenderBlockSide(rotation.Far, center, rotation, lightData.LightLevel, lightData.LightLevelFromLight, lightData.LightColor, x, y, z, mesh, blockHeight, blockWidth, blockDetailUVs, addToCameraCollisionMesh);
            }
        }

        /// <summary>
        /// Builds one face of a box block. The render face uses blockHeight and blockWidth, while
        /// its collision face uses blockHeight with a full width of 1 and goes to the camera
        /// buffer, or to the quadrant's ray buffer when addToCameraCollisionMesh is false. UVs,
        /// indexes and four colours follow, and the new vertices in each buffer are then rotated
        /// about the cell centre unless the block is unrotated.
        /// </summary>
        private void RenderBlockSide(CubeFaces side, Vector3 centerPos, RotatedCubeFaceSelector rotation,
            int lightLevel, int lightLevelFromLight, Color lightColor,
            int x, int y, int z, ChunkMeshData mesh,
            float blockHeight, float blockWidth, List<BlockPack.BlockDetailUV> blockDetailUVs, bool addToCameraCollisionMesh)
        {
            int gridIndex = GetCollisionMeshIndexFromCoords(x, z);

            // Counts are taken before appending, so the rotation touches only this face's
            // vertices.
            int mainStart = (int)mesh.Verts.Count;
            int camStart = (int)CameraCollision.Verts.Count;
            int rayStart = (int)RayCollision[gridIndex].Verts.Count;

            if (side == CubeFaces.Top) //Top
            {

                AddCubeTopVerticies(mesh.Verts, x, y, z, blockHeight, blockWidth);

                if (addToCameraCollisionMesh)
                {
                    AddCubeTopCollisionVerticies(x, y, z, blockHeight, 1f);
                }
                else
                {
                    AddCubeTopRayCollisionVerticies(x, y, z, blockHeight, 1f);
                }
            }
            else if (side == CubeFaces.Bottom) //Bottom
            {
                AddCubeBottomVerticies(mesh.Verts, x, y, z, blockHeight, blockWidth);

                if (addToCameraCollisionMesh)
                {
                    AddCubeBottomCollisionVerticies(x, y, z, blockHeight);
                }
                else
                {
                    AddCubeBottomRayCollisionVerticies(x, y, z, blockHeight, 1f);
                }
            }
            else if (side == CubeFaces.Left) //Left
            {
                AddCubeLeftVerticies(mesh.Verts, x, y, z, blockHeight, blockWidth);

                if (addToCameraCollisionMesh)
                {
                    AddCubeLeftCollisionVerticies(x, y, z, blockHeight);
                }
                else
                {
                     AddCubeLeftRayCollisionVerticies(x, y, z, blockHeight, 1f);
                }
            }
            else if (side == CubeFaces.Right) //Right
            {
                //expanded add cube right collision to allow for pixel perfect grass top to step sides
                AddCubeRightVerticies(mesh.Verts, x, y, z, blockHeight, blockWidth);

                if (addToCameraCollisionMesh)
                {
                    AddCubeRightCollisionVerticies(x, y, z, blockHeight);
                }
                else
                {
                    AddCubeRightRayCollisionVerticies(x, y, z, blockHeight, 1f);
                }
            }
            else if (side == CubeFaces.Near) //Near
            {
                AddCubeNearVerticies(mesh.Verts, x, y, z, blockHeight, blockWidth);

                if (addToCameraCollisionMesh)
                {
                    AddCubeNearCollisionVerticies(x, y, z, blockHeight, 1f);
                }
                else
                {
                    AddCubeNearRayCollisionVerticies(x, y, z, blockHeight, 1f);
                }
            }
            else if (side == CubeFaces.Far) //Far
            {
                AddCubeFarVerticies(mesh.Verts, x, y, z, blockHeight, blockWidth);

                if (addToCameraCollisionMesh)
                {
                    AddCubeFarCollisionVerticies(x, y, z, blockHeight, 1f);
                }
                else
                {
                    AddCubeFarRayCollisionVerticies(x, y, z, blockHeight, 1f);
                }
            }

            AddCubeUVs(mesh.UVs, blockDetailUVs, side);
            AddIndexes(mesh.Indexes, mainStart);

            AddVertexColors4(mesh, lightLevel, lightLevelFromLight, lightColor);

            if (rotation.State != BlockRotationStates.UpUp)
            {
                RotateVerts(mesh.Verts.Count - mainStart, centerPos, rotation.Axis, mesh);
                RotateVerts(CameraCollision.Verts, CameraCollision.Verts.Count - camStart, centerPos, rotation.Axis);
                RotateVerts(RayCollision[gridIndex].Verts, RayCollision[gridIndex].Verts.Count - rayStart, centerPos, rotation.Axis);
            }
        }

        #endregion Build Mesh Block

        /// <summary>
        /// Four colours for each of the six faces, matching the 24 vertices of AddCubeVerticies.
        /// </summary>
        private void AddCubeVertexColors(ChunkMeshData mesh, int lightLevel, int lightLevelFromLight, Color color)
        {
            AddVertexColors4(mesh, lightLevel, lightLevelFromLight, color); //top
            AddVertexColors4(mesh, lightLevel, lightLevelFromLight, color); //bottom
            AddVertexColors4(mesh, lightLevel, lightLevelFromLight, color); //left
            AddVertexColors4(mesh, lightLevel, lightLevelFromLight, color); //right
            AddVertexColors4(mesh, lightLevel, lightLevelFromLight, color); //near
            AddVertexColors4(mesh, lightLevel, lightLevelFromLight, color); //far
        }

        /// <summary>
        /// The vertex colour is sunlight as grey plus the light-source colour, each scaled by its
        /// level over MaxLightLevel. With MaxLightLevel 15, lightLevel 6, lightLevelFromLight 9 and
        /// colour (1, 0.5, 0), grey is 0.4 and light is (0.6, 0.3, 0), giving (1.0, 0.7, 0.4). The
        /// sum is not clamped, so a channel can exceed 1.
        /// </summary>
        private void AddVertexColors4(ChunkMeshData mesh, int lightLevel, int lightLevelFromLight, Color color)
        {
            var white = new Color(1f, 1f, 1f);
            float lightColorContributions = (1f / WorldController.Current.MaxLightLevel) * lightLevelFromLight;
            float ambientBrightness = (1f / WorldController.Current.MaxLightLevel) * lightLevel;

            var ambientColor = ambientBrightness * white; //ambient light value from ambientBrightness in grey.
            var lightColor = lightColorContributions * color; //light from spawning sources limted by the amount of light absorbed by the current block
            var vertexcolor = lightColor + ambientColor;
            mesh.Colors.Add4(vertexcolor, vertexcolor, vertexcolor, vertexcolor);
        }

        /// <summary>
        /// Same colour as AddVertexColors4, repeated count times for faces or models with other
        /// vertex counts; a count of 0 adds nothing.
        /// </summary>
        private void AddVertexColors(ChunkMeshData mesh, int lightLevel, int lightLevelFromLight, Color color, long count)
        {
            var white = new Color(1f, 1f, 1f);
            float lightColorContributions = (1f / WorldController.Current.MaxLightLevel) * lightLevelFromLight;
            float ambientBrightness = (1f / WorldController.Current.MaxLightLevel) * lightLevel;

            var ambientColor = ambientBrightness * white; //ambient light value from ambientBrightness in grey.
            var lightColor = lightColorContributions * color; //light from spawning sources limted by the amount of light absorbed by the current block
            var vertexcolor = lightColor + ambientColor;
            for (int index = 0; index < count; index++)
            {
                mesh.Colors.Add(vertexcolor);
            }
        }

        /// <summary>
        /// These overloads all lead to one routine that rotates the last numberOfAddedVerts
        /// vertices of a list.
        /// </summary>
        private void RotateVerts(long numberOfAddedVerts, Vector3 center, Quaternion axis, ChunkMeshData mesh)
        {
            RotateVerts(mesh.Verts, (int)numberOfAddedVerts, center, axis);
        }

        private void RotateVerts(int numberOfAddedVerts, Vector3 center, Quaternion axis, ChunkMeshData mesh)
        {
            RotateVerts(mesh.Verts, numberOfAddedVerts, center, axis);
        }

        private void RotateVerts(ReusableList<Vector3> verts, long numberOfAddedVerts, Vector3 center, Quaternion axis)
        {
            RotateVerts(verts, (int)numberOfAddedVerts, center, axis);
        }

        /// <summary>
        /// Each vertex is moved into the centre's frame, rotated by the quaternion and moved back:
        /// v' = axis * (v - center) + center. With a quarter turn about y in Unity, an offset of
        /// (0.5, 0, 0) from the centre becomes (0, 0, -0.5).
        /// </summary>
        private void RotateVerts(ReusableList<Vector3> verts, int numberOfAddedVerts, Vector3 center, Quaternion axis)
        {
            for (long index = verts.Count - numberOfAddedVerts; index < verts.Count; index++)
            {
                verts[index] = axis * (verts[index] - center) + center;
            }
        }

        /// <summary>
        /// Draw our entire chunk - it will be built up from MeshDetails verticies, uv and index lists
        /// 
        /// This is SUPER SLOW TO CALL - only call it once then use UpdateMesh() to edit small bits of the
        /// existing mesh
        /// </summary>
        private void RebuildMeshStructure(ChunkMeshData chunkMeshData, Chunk leftChunk = null, Chunk rightChunk = null, Chunk nearChunk = null, Chunk farChunk = null)
        {
            // Walks every column from its highest to its lowest position, so only cells between
            // the two bounds are meshed. A column whose top is below the water level also gets a
            // water quad.
            int x = ChunkSizeX;
            int z = ChunkSizeZ;

            for (int bX = 0; bX < x; bX++)
            {
                for (int bZ = 0; bZ < z; bZ++)
                {
                    // if we are at a y position close to sea level lets add some water
                    if (HighestColumnPositions[bX][bZ] < WorldController.Current.WaterLevelYPos)
                    {
                        RenderWaterBlock(bX, bZ);
                    }

                    // Each column is walked from its top block downwards. UpdateMeshStructure also
                    // adds water at the water level for transparent cells it visits.
                    for (int bY = HighestColumnPositions[bX][bZ]; bY >= LowestColumnPositions[bX][bZ]; bY--)
                    {
                        // send the position and mesh type / name to the update function
                        UpdateMeshStructure(chunkMeshData, bX, bY, bZ, BlockBuildModes.Build, leftChunk, rightChunk, nearChunk, farChunk);
                    }
                }
            }
        }
        #endregion Drawing

        #endregion Methods
    }
}
