/*
 * Builds chunks on a worker thread. Each queued set of coordinates becomes a chunk that is loaded
 * from the given path when a save exists and is otherwise generated from biome noise. The chunk is
 * then meshed and parked in a shared dictionary for other code to collect. Generation picks the
 * biome under the chunk and builds a height map from it. When the chunk lies on a biome border,
 * that map is blended with the neighbouring biome's map, so the border column takes the average of
 * the two. Each column is filled from the surface down, may get a water-line block and a terrain
 * item above the surface, and the chunk finally receives either a village or starting plants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.Villages;
using UnityEngine;

namespace JalleNor.PixCraft.Threading
{
    public class CreateChunkJobQueueController : JobQueueController<CreateChunkJobQueueController.CreateChunkInData>
    {
        /// <summary>
        /// Set in Awake, so the most recently awakened instance is the one other code reaches.
        /// </summary>
        public static CreateChunkJobQueueController Current;

        public readonly object FinishedChunkLocker = new object();
        private Dictionary<string, Chunk> _finishedChunks = new Dictionary<string, Chunk>();

        /// <summary>
        /// The lock covers only reading the reference. The returned dictionary is the live one the
        /// worker adds to, so callers must hold FinishedChunkLocker while reading, iterating or
        /// removing entries.
        /// </summary>
        public Dictionary<string, Chunk> FinishedChunks
        {
            get
            {
                lock (FinishedChunkLocker)
                {
                    return _finishedChunks;
                }
            }
            private set { _finishedChunks = value; }
        }

        /// <summary>
        /// Job payload: the chunk coordinates, the material name handed to mesh generation, and the
        /// save path that is tried before generating.
        /// </summary>
        public struct CreateChunkInData
        {
            public int CX;
            public int CY;
            public int CZ;
            public string MaterialName;
            public string Path;

            public CreateChunkInData(int cx, int cy, int cz, string materialName, string path)
            {
                CX = cx;
                CY = cy;
                CZ = cz;
                MaterialName = materialName;
                Path = path;
            }
        }

        /// <summary>
        /// Runs on the worker thread. A successful load from Path skips generation entirely. Any
        /// exception from loading or generating is logged, and the chunk is returned in whatever
        /// state it reached, so a failure yields a chunk object rather than an exception.
        /// </summary>
        public static Chunk CreateChunk(CreateChunkInData chunkData)
        {
            var chunkKey = new ChunkKey(chunkData.CX, chunkData.CY, chunkData.CZ);
            var chunk = new Chunk(chunkKey);

            var width = Chunk.ChunkSizeX;
            // The Z size serves as the second dimension of every height map, so maps are indexed
            // [x][z].
            var height = Chunk.ChunkSizeZ;

            try
            {
                if (!ChunkSerializer.Load(chunkData.Path, chunk))
                {
                    GenerateNewChunk(chunkData, chunk, width, height);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            return chunk;
        }

        /// <summary>
        /// Maps biome-grid coordinates to a biome instance. When the factory returns null, this
        /// logs and passes null on. GenerateNewChunk dereferences the result, so that case surfaces
        /// as an exception logged by CreateChunk.
        /// </summary>
        private static IBiome GetBiomeFromBiomePoint(int biomeX, int biomeZ)
        {
            var biomeType = BiomesController.Current.GetBiomeTypeFromPoint(biomeX, biomeZ);
            var biome = BiomeFactory.GetBiome(biomeType);
            if (biome == null)
            {
                Debug.LogErrorFormat("Failed to create biome of type '{0}'.", biomeType);
            }
            return biome;
        }

        /// <summary>
        /// Allocates a width-by-height jagged array and lets the biome fill it for the given chunk
        /// coordinates. Neighbour maps are produced with this chunk's own coordinates, so all maps
        /// describe the same area and can be blended point by point.
        /// </summary>
        private static float[][] GetMapFromBiomePoint(IBiome biome, int chunkX, int chunkZ, int biomeWidth, int biomeHeight)
        {
            var map = new float[biomeWidth][];

            for (int i = 0; i < biomeWidth; i++)
            {
                map[i] = new float[biomeHeight];
            }

            biome.GenerateMap(map, biomeWidth, biomeHeight, chunkX, chunkZ);

            return map;
        }

        private static void GenerateNewChunk(CreateChunkInData chunkData, Chunk chunk, int width, int height)
        {
            bool isEdgeChunk = false;

            // Grid cell of the biome containing this chunk, computed from X and Z only; its x and
            // y components are the grid's X and Z.
            Vector2 biomeGridPosition = BiomesController.GetBiomeId(new ChunkKey(chunkData.CX, 0, chunkData.CZ));

            IBiome centerBiome = GetBiomeFromBiomePoint((int)biomeGridPosition.x, (int)biomeGridPosition.y);

            chunk.SetBiomeType(centerBiome.Type);
            
            float[][] leftMap = null;
            float[][] rightMap = null;
            float[][] farMap = null;
            float[][] nearMap = null;

            float[][] centerMap = GetMapFromBiomePoint(centerBiome, chunkData.CX, chunkData.CZ, width, height);

            var isOnLeft = false;
            var isOnRight = false;
            var isOnNear = false;
            var isOnFar = false;

            // A biome cell spans BiomeWidth chunks along X. With BiomeWidth 4, CX 0 is the left
            // end and CX 3 the right end. For negatives the index is shifted by one, so CX -1
            // gives 0 and counts as right, while CX -4 gives 3 and counts as left. With BiomeWidth
            // 1 every chunk is both left and right.
            if (chunkData.CX < 0)
            {
                isOnLeft = ((Math.Abs(chunkData.CX) - 1) % WorldController.Current.BiomeWidth) == (WorldController.Current.BiomeWidth - 1);
                isOnRight = ((Math.Abs(chunkData.CX) - 1) % WorldController.Current.BiomeWidth) == 0;
            }
            else
            {
                isOnLeft = (chunkData.CX % WorldController.Current.BiomeWidth) == 0;
                isOnRight = (chunkData.CX % WorldController.Current.BiomeWidth) == (WorldController.Current.BiomeWidth - 1);
            }

            // Same rule on Z: near is the low-Z end of the biome cell and far is the high-Z end.
            if (chunkData.CZ < 0)
            {
                isOnNear = ((Math.Abs(chunkData.CZ) - 1) % WorldController.Current.BiomeHeight) == (WorldController.Current.BiomeHeight - 1);
                isOnFar = ((Math.Abs(chunkData.CZ) - 1) % WorldController.Current.BiomeHeight) == 0;
            }
            else
            {
                isOnNear = (chunkData.CZ % WorldController.Current.BiomeHeight) == 0;
                isOnFar = (chunkData.CZ % WorldController.Current.BiomeHeight) == (WorldController.Current.BiomeHeight - 1);
            }

            // Neighbour biomes and their maps are built only for border chunks. The blending
            // branches below read each map only when its matching flag is set.
            if (isOnLeft || isOnRight || isOnNear || isOnFar)
            {
                isEdgeChunk = true;

                IBiome leftBiome = GetBiomeFromBiomePoint((int)biomeGridPosition.x - 1, (int)biomeGridPosition.y);
                IBiome rightBiome = GetBiomeFromBiomePoint((int)biomeGridPosition.x + 1, (int)biomeGridPosition.y);
                IBiome farBiome = GetBiomeFromBiomePoint((int)biomeGridPosition.x, (int)biomeGridPosition.y + 1);
                IBiome nearBiome = GetBiomeFromBiomePoint((int)biomeGridPosition.x, (int)biomeGridPosition.y - 1);

                leftMap = GetMapFromBiomePoint(leftBiome, chunkData.CX, chunkData.CZ, width, height);
                rightMap = GetMapFromBiomePoint(rightBiome, chunkData.CX, chunkData.CZ, width, height);
                farMap = GetMapFromBiomePoint(farBiome, chunkData.CX, chunkData.CZ, width, height);
                nearMap = GetMapFromBiomePoint(nearBiome, chunkData.CX, chunkData.CZ, width, height);
            }

            // maxHeight is the span of heights, not the top: cy runs from minHeight to minHeight +
            // maxHeight. If ChunkSizeY were 100, minHeight would be 28 and maxHeight 58, so
            // surfaces would fall between 28 and 86.
            int maxHeight = (int)(Chunk.ChunkSizeY * 0.6f) - 2;
            int minHeight = (int)(Chunk.ChunkSizeY * 0.3f) - 2;

            bool shouldBuildWaterLine = centerBiome.ShouldBuildBlocksOnWaterLine;
            BlockDetail waterLineBlockDetail = shouldBuildWaterLine
                ? BlockPackController.Current.GetBlockByKey(centerBiome.WaterLineBlockKey)
                : null;
            // Block details for all generated ground come from the default pack's default
            // collection, which is looked up once outside the column loops.
            var defaultPack = BlockPackController.Current.DefaultBlockPackIndex;
            var defaultCollection = BlockPackController.Current.DefaultCollectionIndex;
            var defaultDetails = BlockPackController.Current.Packs[defaultPack].Collections[defaultCollection].Details;

            for (int x = 0; x < Chunk.ChunkSizeX; x++)
                for (int z = 0; z < Chunk.ChunkSizeZ; z++)
                {
                    float pointToUse = 0f;

                    // Corner chunks average two blends and drop the plain center term, while edge
                    // chunks average one blend with the center. The first matching branch wins, so
                    // a chunk flagged both left and right takes a left branch.
                    if (isOnLeft && isOnNear)
                    {
                        pointToUse += Mathf.Lerp(leftMap[x][z], centerMap[x][z], (1f * x) / Chunk.ChunkSizeX)/2;
                        pointToUse += Mathf.Lerp(nearMap[x][z], centerMap[x][z], (1f * z) / Chunk.ChunkSizeZ)/2;
                    }
                    else if (isOnLeft && isOnFar)
                    {
                        pointToUse += Mathf.Lerp(leftMap[x][z], centerMap[x][z], (1f * x) / Chunk.ChunkSizeX)/2;
                        pointToUse += Mathf.Lerp(farMap[x][z], centerMap[x][z], 1f - (1f * z) / Chunk.ChunkSizeZ)/2;
                    }
                    else if (isOnRight && isOnFar)
                    {
                        pointToUse += Mathf.Lerp(rightMap[x][z], centerMap[x][z], 1f - (1f * x) / Chunk.ChunkSizeX)/2;
                        pointToUse += Mathf.Lerp(farMap[x][z], centerMap[x][z], 1f - (1f * z) / Chunk.ChunkSizeZ)/2;
                    }
                    else if (isOnRight && isOnNear)
                    {
                        pointToUse += Mathf.Lerp(rightMap[x][z], centerMap[x][z], 1f - (1f * x) / Chunk.ChunkSizeX)/2;
                        pointToUse += Mathf.Lerp(nearMap[x][z], centerMap[x][z], (1f * z) / Chunk.ChunkSizeZ)/2;
                    }
                    else if (isOnLeft)
                    {
                        // Here t is x / ChunkSizeX. At x = 0 the result is half the left map plus
                        // half the center, which is the border value, and it rises toward pure
                        // center across the chunk. With left -0.4 and center 0.6 at x = 0, the
                        // value is -0.2 + 0.3 = 0.1.
                        pointToUse += Mathf.Lerp(leftMap[x][z], centerMap[x][z], (1f * x) / Chunk.ChunkSizeX)/2;
                        pointToUse += centerMap[x][z]/2;
                    }
                    else if (isOnNear)
                    {
                        pointToUse += Mathf.Lerp(nearMap[x][z], centerMap[x][z], (1f*z) / Chunk.ChunkSizeZ)/2;
                        pointToUse += centerMap[x][z]/2;
                    }
                    else if (isOnRight)
                    {
                        // Mirror of the left case: t is 1 - x / ChunkSizeX, so column 0 is pure
                        // center and the last column approaches the half-and-half border value.
                        pointToUse += Mathf.Lerp(rightMap[x][z], centerMap[x][z], 1f - (1f * x) / Chunk.ChunkSizeX)/2;
                        pointToUse += centerMap[x][z]/2;
                    }
                    else if (isOnFar)
                    {
                        pointToUse += Mathf.Lerp(farMap[x][z], centerMap[x][z], 1f - (1f * z) / Chunk.ChunkSizeZ)/2;
                        pointToUse += centerMap[x][z]/2;
                    }
                    else
                    {
                        pointToUse = centerMap[x][z];
                    }

                    // Clamped to [-1, 1] so the normalised height below stays within 0..1.
                    if (pointToUse < -1f)
                    {
                        pointToUse = -1f;
                    }
                    else if (pointToUse > 1f)
                    {
                        pointToUse = 1f;
                    }

                    // normalize noise from 0 to 1
                    float noised = (pointToUse / 2f) + 0.5f;

                    // make sure we stay between the min and max heights
                    noised *= maxHeight;

                    // Continuing the 100-high example, a value of 0 normalises to 0.5, scales to
                    // 29 and gives a surface at cy 57. The clamps keep cy + 1 a valid Y for the
                    // terrain item placed above the surface.
                    var cy = (int)noised;
                    cy += minHeight;
                    if (cy >= Chunk.ChunkSizeY - 1)
                    {
                        cy = Chunk.ChunkSizeY - 2;
                    }
                    else if (cy < 0)
                    {
                        cy = 0;
                    }

                    if (cy <= Chunk.ChunkSizeY - 2)
                        AddTerrainItem(centerBiome, chunk, null, null, null, null, null, null, null, null, x, cy + 1, z);

                    // The lowest recorded position is five below the surface and can go below zero
                    // for very low columns.
                    chunk.SetLowestPos(x, cy - 5, z);
                    chunk.SetHighestPos(x, cy + 1, z);

                    // A column whose surface lies below the water level gets one block with the
                    // biome's water-line key at the water level, and that block becomes the
                    // column's highest position. Cells between the surface and that block are not
                    // filled here.
                    if (cy < WorldController.Current.WaterLevelYPos && shouldBuildWaterLine)
                    {
                        chunk.Blocks[x, WorldController.Current.WaterLevelYPos, z] = Block.Ground;
                        chunk.Blocks[x, WorldController.Current.WaterLevelYPos, z].BlockKey = centerBiome.WaterLineBlockKey;
                        chunk.Blocks[x, WorldController.Current.WaterLevelYPos, z].MaximumMoistureLevel = (byte)waterLineBlockDetail.MaximumMoistureLevel;
                        chunk.SetHighestPos(x, WorldController.Current.WaterLevelYPos, z);
                    }

                    // Fills from the surface down to y 0. The biome chooses each key from y, the
                    // surface height cy and the chunk coordinates.
                    for (int y = cy; y >= 0; y--)
                    {
                        int blockKey = centerBiome.GetBlockKey(x, y, z, cy, chunkData.CX, chunkData.CZ);

                        var detailsIndex = BlockPackController.Current.GetDetailsIndexFromBlockKey(blockKey);
                        var blockDetail = defaultDetails[detailsIndex];

                        chunk.Blocks[x, y, z] = Block.Ground;
                        chunk.Blocks[x, y, z].BlockKey = blockKey;
                        chunk.Blocks[x, y, z].MaximumMoistureLevel = (byte)blockDetail.MaximumMoistureLevel;
                    }
                }

            // When any orthogonal neighbour may host a village, or the chunk sits on a biome
            // border, the recorded lowest positions around the chunk's outer ring are pushed down
            // by three times the larger horizontal chunk size, e.g. 48 for a 16-wide chunk. Corner
            // columns are visited by both loops, so they are adjusted twice.
            if (VillageController.ShouldBuildVillage(chunk.LeftKey, -1)
                || VillageController.ShouldBuildVillage(chunk.RightKey, -1)
                || VillageController.ShouldBuildVillage(chunk.FarKey, -1)
                || VillageController.ShouldBuildVillage(chunk.NearKey, -1)
                || isEdgeChunk)
            {
                for (int x = 0; x < Chunk.ChunkSizeX; x++)
                {
                    chunk.SetLowestPos(x, chunk.LowestColumnPositions[x][0] - (Math.Max(Chunk.ChunkSizeX, Chunk.ChunkSizeZ) * 3), 0);
                    chunk.SetLowestPos(x, chunk.LowestColumnPositions[x][Chunk.ChunkSizeZ - 1] - (Math.Max(Chunk.ChunkSizeX, Chunk.ChunkSizeZ) * 3), Chunk.ChunkSizeZ - 1);
                }

                for (int z = 0; z < Chunk.ChunkSizeZ; z++)
                {
                    chunk.SetLowestPos(0, chunk.LowestColumnPositions[0][z] - (Math.Max(Chunk.ChunkSizeX, Chunk.ChunkSizeZ) * 3), z);
                    chunk.SetLowestPos(Chunk.ChunkSizeX - 1, chunk.LowestColumnPositions[Chunk.ChunkSizeX - 1][z] - (Math.Max(Chunk.ChunkSizeX, Chunk.ChunkSizeZ) * 3), z);
                }
            }

            // The village check uses the chunk's lowest surface position. A chunk gets either a
            // village or the initial plants here, never both.
            if (VillageController.ShouldBuildVillage(chunk.Key, chunk.LowestSurfaceYPos))
            {
                VillageController.Current.CreateVillageOnChunk(chunk);
            }
            else
            {
                FarmingController.SetupInitialPlants(chunk);
            }
        }

        /// <summary>
        /// Picks one of the MiningMaterialTypes members by an index from WorldController.RandomNext
        /// and places that material at the given cell.
        /// </summary>
        private static void AddMinedMaterialBlock(Chunk chunk, int x, int y, int z, int key)
        {
            var supportedTypes = new List<MiningMaterialTypes>(Enum.GetValues(typeof(MiningMaterialTypes)).Cast<MiningMaterialTypes>());
            var randomIndex = WorldController.RandomNext(supportedTypes.Count);
            var type = supportedTypes[randomIndex];

            chunk.AddMiningMaterialBlockAt(x, y, z, type);
        }

        /// <summary>
        /// Places at most one terrain item at the cell, and Y positions outside 0..ChunkSizeY-1 are
        /// ignored. The biome decides through its return value and the ref argument whether an item
        /// appears and which one. Generation passes null for all eight neighbour chunks.
        /// </summary>
        private static void AddTerrainItem(IBiome biome, Chunk chunk, Chunk left, Chunk right, Chunk near, Chunk far, Chunk farLeft, Chunk farRight, Chunk nearLeft, Chunk nearRight, int x, int yPos, int z)
        {
            if (yPos < 0 || yPos > Chunk.ChunkSizeY - 1)
                return;

            var terrainType = World.TerrainItems.TerrainItemTypes.Fence1;
            if (biome.GetTerrainType(x, yPos, z, chunk.Key.X, chunk.Key.Z, ref terrainType))
            {
                chunk.AddTerrainItemAt(x, yPos, z, terrainType, World.TypesOfBlocks.BlockShapes.Block, RotatedCubeFaceSelector.Default, left, right, near, far, farLeft, farRight, nearLeft, nearRight, true, true);
            }
        }

        private void Awake()
        {
            Current = this;
        }

        /// <summary>
        /// Runs on a thread-pool thread, one at a time per controller. Adding a key that is already
        /// present throws inside the try, so a repeated job for the same coordinates is logged and
        /// its new chunk discarded. Setting IsThreadFree at the end lets the next Update dispatch
        /// another job.
        /// </summary>
        protected override void Worker(object data)
        {
            IsThreadFree = false;

            CreateChunkInData chunkData;

            lock (QueueLocker)
            {
                chunkData = Queue.Dequeue();
            }

            try
            {
                var chunk = CreateChunk(chunkData);
                chunk.GenerateMeshStructure(chunkData.MaterialName, -1, -1, -1, true);


                lock (FinishedChunkLocker)
                {
                    _finishedChunks.Add(ChunkKey.GetChunkKey(chunkData.CX, chunkData.CY, chunkData.CZ), chunk);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

            IsThreadFree = true;
        }
    }
}
