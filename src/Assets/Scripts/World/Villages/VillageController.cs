/*
 * Places prebuilt villages on world chunks and keeps track of the active ones. A village is
 * created either fresh, by flattening a chunk and merging a block pattern into it, or from saved
 * values, by rebuilding only the Village record. In both cases the Village goes into a
 * lock-guarded queue, and Update later moves each queued village into the active list and enables
 * it. Patterns are built on first request and then cached. ShouldBuildVillage decides which chunks
 * qualify, and GetSaveData turns the active list into records that carry the same values
 * LoadVillageOntoChunk takes.
 */
using System;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.NPCs;
using UnityEngine;
using System.Linq;

namespace JalleNor.PixCraft.World.Villages
{
    /// <summary>
    /// Reached through the static Current. Its instance state is the pending setup queue and the
    /// active village list, both shared by the methods below.
    /// </summary>
    public class VillageController : MonoBehaviour
    {
        ////
        ////  Public Static Field(s)
        ////
        public static VillageController Current;

        ////
        ////  Field(s)
        ////
        public Vector3 StartingVillageChunkId = new Vector3(-1, 0, -1);
        public int MinimumDistanceBetweenVillages = 10;
        public int MaximumDistanceBetweenVillages = 10;

        //// internal global lock for syncronizing "SetupVillage..." methods

        private readonly object VillagesToSetupLock = new object();

        //// collection of setup required
        private List<Village> _villagesToSetup = new List<Village>();

        //// collection of all currently active villages 
        private List<Village> _villages = new List<Village>();

        ////
        ////  Pattern Field(s)
        ////
        private BlockPatternDescriptor _pattern1;

        ////
        ////  Monobehaviour Method(s)
        ////
        private void Awake()
        {
            // Current holds whichever instance ran Awake last. Setting it here, before any Start
            // or Update runs, lets other objects reach the controller from their own Start.
            Current = this;
        }

        ////
        ////  Monobehaviour Method(s)
        ////
        private void Update()
        {
            //// if there are villages, setup required

            lock (VillagesToSetupLock)
            {
                // The queue is drained under the same lock that CreateVillageOnChunk and
                // LoadVillageOntoChunk take when they add. No village can therefore arrive between
                // this loop and the Clear below and be discarded unseen.
                for (var i = 0; i < VillagesToSetup.Count; i++)
                {
                    Village village = VillagesToSetup[i];

                    Village foundVillage = null;

                    // A linear search by chunk key. A village already active on the same chunk is
                    // replaced rather than kept alongside it, so this path keeps at most one entry
                    // per key, which DisableVillage's SingleOrDefault depends on.
                    for (var a = 0; a < Villages.Count; a++)
                    {
                        Village v = Villages[a];

                        if (v.Chunk.Key == village.Chunk.Key)
                        {
                            foundVillage = v;
                            break;
                        }
                    }

                    if (foundVillage != null)
                    {
                        Villages.Remove(foundVillage);
                    }

                    // The village is appended and is enabled only after it is in Villages. If two
                    // villages for the same key are queued in one frame, the second replaces the
                    // first within this same loop.
                    Villages.Add(village);

                    village.Enable();
                }

                // Cleared once after the loop rather than per item, so the indices stay valid
                // while iterating.
                VillagesToSetup.Clear();
            }
        }

        ////
        ////  Static Method(s)
        ////
        public static bool ShouldBuildVillage(ChunkKey key, int lowestYPos = -1)
        {
            // -1 is the default and means no height was given, so the water check is skipped. A
            // lowest point at or below the water level rejects the chunk.
            if (lowestYPos != -1)
            {
                if (lowestYPos <= WorldController.Current.WaterLevelYPos)
                {
                    return false;
                }
            }

            // A chunk qualifies when both coordinates sit at the middle of their biome cell.
            // Absolute values make negative keys mirror positive ones. With BiomeWidth 10,
            // BiomeWidth / 2 is 5 by integer division, so X of 5, 15 or -5 passes while 0 or 10
            // fails; Z follows the same rule with BiomeHeight.
            if (System.Math.Abs(key.X) % WorldController.Current.BiomeWidth == WorldController.Current.BiomeWidth / 2
                && System.Math.Abs(key.Z) % WorldController.Current.BiomeHeight == WorldController.Current.BiomeHeight / 2)
            {
                return true;
            }

            return false;
        }

        ////
        ////  Method(s)
        ////
        /// <summary>
        /// creates a village on the given chunk
        /// </summary>
        public void CreateVillageOnChunk(Chunk chunk)
        {
            ////
            //// lets flatten the chunk then build our village
            ////
            FlattenChunk(chunk);

            // Flattening has to come first so the pattern is merged onto level ground with nothing
            // left above it. New villages always use pattern 1.
            var bp = GetPattern(1);

            // One below the lowest surface height, e.g. a LowestSurfaceYPos of 20 gives 19. The
            // same value goes both to the merge and to the Village constructor.
            var yPos = chunk.LowestSurfaceYPos - 1;

            bp.MergeWithChunk(chunk, yPos);

            var village = new Village(chunk, bp, yPos);

            // Only the queue is touched here. The village becomes active and enabled when the next
            // Update drains the queue.
            lock (VillagesToSetupLock)
            {
                VillagesToSetup.Add(village);
            }
        }

        /// <summary>
        /// Rebuilds a village from saved values, taking patternId and startingYPos as given. Unlike
        /// CreateVillageOnChunk, it neither flattens the chunk nor merges the pattern; only the
        /// Village record is queued. An unknown pattern id is logged and nothing is queued.
        /// </summary>
        public void LoadVillageOntoChunk(Chunk chunk, int patternId, int startingYPos)
        {
            var bp = GetPattern(patternId);

            if (bp == null)
            {
                Debug.LogFormat("Failed to find Village Pattern Id: {0}", patternId);
                return;
            }

            var village = new Village(chunk, bp, startingYPos);

            lock (VillagesToSetupLock)
            {
                VillagesToSetup.Add(village);
            }
        }

        /// <summary>
        /// Finds the active village by chunk key and calls Disable on it; an unknown key is
        /// ignored. The entry stays in Villages, so GetSaveData still includes it, and a village
        /// queued later for the same key replaces it in Update. SingleOrDefault throws if two
        /// active villages share the key.
        /// </summary>
        public void DisableVillage(ChunkKey key)
        {
            var village = Villages.Where(v => v.Chunk.Key == key).SingleOrDefault();

            if (village == null)
            {
                return;
            }

            village.Disable();
        }

        /// <summary>
        /// Builds a new list each call, with one record per active village in list order: its chunk
        /// key, its pattern's Id and its starting point on the chunk. An empty active list yields
        /// an empty result.
        /// </summary>
        public List<VillageSaveData> GetSaveData()
        {
            var saveData = new List<VillageSaveData>();

            foreach (var village in Villages)
            {
                saveData.Add(new VillageSaveData(village.Chunk.Key, village.Pattern.Id, village.PatternStartingPointOnChunk));
            }

            return saveData;
        }

        ////
        ////  Properties
        ////
        /// <summary>
        /// village pattern 1
        /// </summary>
        public BlockPatternDescriptor Pattern1
        {
            get { return _pattern1; }
            set { _pattern1 = value; }
        }

        public List<Village> VillagesToSetup
        {
            get { return _villagesToSetup; }
            set { _villagesToSetup = value; }
        }

        public List<Village> Villages
        {
            get { return _villages; }
            set { _villages = value; }
        }

        /// <summary>
        /// Levels the chunk so the pattern has a clear area. In every column the block at
        /// LowestYPos is rewritten as plain ground with default rotation, full-block shape and no
        /// terrain item. Every block from LowestSurfaceYPos + 1 up to HighestYPos is emptied, and
        /// the column's highest position is recorded as LowestSurfaceYPos.
        /// </summary>
        private void FlattenChunk(Chunk chunk)
        {
            var sx = Chunk.ChunkSizeX;
            var sz = Chunk.ChunkSizeZ;

            // One ground block key is chosen per call, read from Block.BlockKeys at index
            // LowestSurfaceYPos, and used for every column.
            var blockKey = Block.BlockKeys[chunk.LowestSurfaceYPos];

            for (var x = 0; x < sx; x++)
            {
                for (var z = 0; z < sz; z++)
                {
                    chunk.Blocks[x, chunk.LowestYPos, z].BlockType = BlockTypes.Ground;
                    chunk.Blocks[x, chunk.LowestYPos, z].BlockKey = blockKey;
                    chunk.Blocks[x, chunk.LowestYPos, z].RotationState = RotatedCubeFaceSelector.Default.State;
                    chunk.Blocks[x, chunk.LowestYPos, z].BlockShape = TypesOfBlocks.BlockShapes.Block;
                    chunk.Blocks[x, chunk.LowestYPos, z].TerrainItemType = TerrainItems.TerrainItemTypes.None;

                    //// remove all blocks above the block pattern area
                    for (var y = chunk.LowestSurfaceYPos + 1; y <= chunk.HighestYPos; y++)
                    {
                        // Blocks from LowestYPos + 1 through LowestSurfaceYPos keep their current
                        // contents; only the space above the surface is cleared.
                        chunk.Blocks[x, y, z] = Block.Empty;
                    }

                    // Keeps the per-column height data in step with the cleared blocks, so readers
                    // of the column's highest position see the new flat top.
                    chunk.SetHighestPos(x, chunk.LowestSurfaceYPos, z);
                }
            }
        }

        /// <summary>
        /// Empties every terrain-item block between LowestYPos and HighestYPos in all columns and
        /// leaves every other block type in place.
        /// </summary>
        private void RemoveAllTerrainItems(Chunk chunk)
        {
            var sx = Chunk.ChunkSizeX;
            var sz = Chunk.ChunkSizeZ;

            for (var x = 0; x < sx; x++)
            {
                for (var z = 0; z < sz; z++)
                {
                    for (var y = chunk.LowestYPos; y <= chunk.HighestYPos; y++)
                    {
                        if (chunk.Blocks[x, y, z].BlockType == BlockTypes.TerrainItem)
                        {
                            chunk.Blocks[x, y, z] = Block.Empty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds pattern 1 on first request and caches it in Pattern1, so later villages share the
        /// same descriptor; any other index returns null. A failed build leaves Pattern1 null, so
        /// the next request tries again and logs again.
        /// </summary>
        private BlockPatternDescriptor GetPattern(int index)
        {
            if (index == 1)
            {
                if (Pattern1 == null)
                {
                    Pattern1 = BuildPattern1();

                    if (Pattern1 == null)
                    {
                        Debug.LogError("Failed to build 'Pattern 1'");
                        return null;
                    }
                }

                return Pattern1;
            }

            return null;
        }

        //// create first pattern
        private BlockPatternDescriptor BuildPattern1()
        {
            // Lays out the whole village in pattern coordinates, with x and z between 0 and 15 and
            // y from 0, the ground layer, up to 7. A block lookup by name returns -1 when the pack
            // lacks that block. Any such miss abandons the build with a logged error and a null
            // result, which GetPattern passes on.
            var bp = new BlockPatternDescriptor(1, 9);

            //// building floor
            var rotatedFace = RotatedCubeFaceSelector.Default;

            bp.SetMergeOptions(0, BlockPatternDescriptor.MergeOptions.IgnoreIfEmpty);

            var bricks7Key = BlockPackController.Current.GetBlockKeyByName("Bricks 7");

            if (bricks7Key == -1)
            {
                Debug.LogError("Failed to find 'Bricks 7'");
                return null;
            }

            // Layer 0 is the ground. Two-wide brick strips at x 7 and 8 run from z 1 to 4 and from
            // z 11 to 14, meeting the ring built further down at z 5 and z 10.
            bp.AddBlock(bricks7Key, 7, 0, 1);
            bp.AddBlock(bricks7Key, 8, 0, 1);

            bp.AddBlock(bricks7Key, 7, 0, 2);
            bp.AddBlock(bricks7Key, 8, 0, 2);

            bp.AddBlock(bricks7Key, 7, 0, 3);
            bp.AddBlock(bricks7Key, 8, 0, 3);

            bp.AddBlock(bricks7Key, 7, 0, 4);
            bp.AddBlock(bricks7Key, 8, 0, 4);

            bp.AddBlock(bricks7Key, 7, 0, 11);
            bp.AddBlock(bricks7Key, 8, 0, 11);

            bp.AddBlock(bricks7Key, 7, 0, 12);
            bp.AddBlock(bricks7Key, 8, 0, 12);

            bp.AddBlock(bricks7Key, 7, 0, 13);
            bp.AddBlock(bricks7Key, 8, 0, 13);

            bp.AddBlock(bricks7Key, 7, 0, 14);
            bp.AddBlock(bricks7Key, 8, 0, 14);

            //// build paths from and into village

            ////
            ////  "Down" Path up to village
            ////

            bp.AddBlock(bricks7Key, 1, 0, 7);
            // Matching strips at z 7 and 8 cover x 1 to 4 and x 11 to 14, so the four strips form
            // a cross around the central square.
            bp.AddBlock(bricks7Key, 1, 0, 8);

            bp.AddBlock(bricks7Key, 2, 0, 7);
            bp.AddBlock(bricks7Key, 2, 0, 8);

            bp.AddBlock(bricks7Key, 3, 0, 7);
            bp.AddBlock(bricks7Key, 3, 0, 8);

            bp.AddBlock(bricks7Key, 4, 0, 7);
            bp.AddBlock(bricks7Key, 4, 0, 8);

            ////
            ////  "Up" Path down from village
            ////

            bp.AddBlock(bricks7Key, 11, 0, 7);
            bp.AddBlock(bricks7Key, 11, 0, 8);

            bp.AddBlock(bricks7Key, 12, 0, 7);
            bp.AddBlock(bricks7Key, 12, 0, 8);

            bp.AddBlock(bricks7Key, 13, 0, 7);
            bp.AddBlock(bricks7Key, 13, 0, 8);

            bp.AddBlock(bricks7Key, 14, 0, 7);
            bp.AddBlock(bricks7Key, 14, 0, 8);

            //// ramp one

            bp.AddBlock(bricks7Key, 5, 0, 5);
            // The rows at z 5 and z 10 from x 5 to 10, together with the columns at x 5 and x 10
            // for z 6 to 9 below, close a brick ring around the inner 4 by 4 square, x 6 to 9 and
            // z 6 to 9.
            bp.AddBlock(bricks7Key, 6, 0, 5);
            bp.AddBlock(bricks7Key, 7, 0, 5);
            bp.AddBlock(bricks7Key, 8, 0, 5);
            bp.AddBlock(bricks7Key, 9, 0, 5);
            bp.AddBlock(bricks7Key, 10, 0, 5);

            //// ramp two

            bp.AddBlock(bricks7Key, 5, 0, 10);
            bp.AddBlock(bricks7Key, 6, 0, 10);
            bp.AddBlock(bricks7Key, 7, 0, 10);
            bp.AddBlock(bricks7Key, 8, 0, 10);
            bp.AddBlock(bricks7Key, 9, 0, 10);
            bp.AddBlock(bricks7Key, 10, 0, 10);

            //// building left and right ramps and terrain items

            bp.AddBlock(bricks7Key, 5, 0, 6);
            bp.AddBlock(bricks7Key, 5, 0, 7);
            bp.AddBlock(bricks7Key, 5, 0, 8);
            bp.AddBlock(bricks7Key, 5, 0, 9);

            bp.AddBlock(bricks7Key, 10, 0, 6);
            bp.AddBlock(bricks7Key, 10, 0, 7);
            bp.AddBlock(bricks7Key, 10, 0, 8);
            bp.AddBlock(bricks7Key, 10, 0, 9);

            ////
            ////  Terrain Items End Towers and 4 Poles
            ////

            ////
            ////  Bottom towers and poles
            ////
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.TallStoneTower, 1, 1, 1);   //// left

            // The four towers stand on layer 1, one on each corner, at x and z of 1 and 14.
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.TallStoneTower, 14, 1, 1);  //// right

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.TallStoneTower, 1, 1, 14);  //// left

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.TallStoneTower, 14, 1, 14); //// right

            //// where the 2 "Down" paths split
            ////
            //// torches to the left and right of path spilt

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.TorchOnGround, 7, 1, 7);
            // Torches fill the four centre cells, x 7 to 8 and z 7 to 8. The plain and flipped
            // items alternate, so each diagonal pair matches.
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.TorchOnGround, 8, 1, 8);

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.TorchOnGroundFlipped, 7, 1, 8);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.TorchOnGroundFlipped, 8, 1, 7);

            ////
            //// 6 bench inside the arc "up side"
            ////

            rotatedFace = RotatedCubeFaceSelector.UpRight;

            // Benches on the z 6 and z 9 rows use UpRight, while the ones at x 6 and x 9 keep the
            // default rotation.
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BenchStoneTwoSided, 7, 1, 6, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BenchStoneTwoSided, 8, 1, 6, rotatedFace);

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BenchStoneTwoSided, 7, 1, 9, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BenchStoneTwoSided, 8, 1, 9, rotatedFace);

            //// side benches

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BenchStoneTwoSided, 6, 1, 7);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BenchStoneTwoSided, 6, 1, 8);

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BenchStoneTwoSided, 9, 1, 7);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BenchStoneTwoSided, 9, 1, 8);

            ////
            //// the corners in the inside of the arc are an L shape 
            ////
            rotatedFace = RotatedCubeFaceSelector.UpRight;

            // Each corner of the inner square gets its own rotation, stepping through UpRight,
            // UpDown, UpLeft and UpUp as the corners go from (6,6) to (6,9) to (9,9) to (9,6).
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.CornerRoundUp, 6, 1, 6, rotatedFace);

            rotatedFace = RotatedCubeFaceSelector.UpDown;

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.CornerRoundUp, 6, 1, 9, rotatedFace);

            rotatedFace = RotatedCubeFaceSelector.UpLeft;

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.CornerRoundUp, 9, 1, 9, rotatedFace);

            rotatedFace = RotatedCubeFaceSelector.UpUp;

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.CornerRoundUp, 9, 1, 6, rotatedFace);

            ////
            //// Building first tower and stair steps
            ////

            var wall15Key = BlockPackController.Current.GetBlockKeyByName("Wall 15");

            if (wall15Key == -1)
            {
                Debug.LogError("Failed to find 'Wall 15'");
                return null;
            }

            // Wall 15 blocks two high, at y 1 and 2, close two ends of the cross: x 7 to 8 on the
            // z 15 edge and z 7 to 8 on the x 0 edge.
            bp.AddBlock(wall15Key, 7, 1, 15);
            bp.AddBlock(wall15Key, 8, 1, 15);

            bp.AddBlock(wall15Key, 7, 2, 15);
            bp.AddBlock(wall15Key, 8, 2, 15);

            ////
            //// Building left ramp "Down" to second floor
            ////
            bp.AddBlock(wall15Key, 0, 1, 7);
            bp.AddBlock(wall15Key, 0, 1, 8);

            bp.AddBlock(wall15Key, 0, 2, 7);
            bp.AddBlock(wall15Key, 0, 2, 8);

            ////
            //// Outer Wall North, South, East, West
            ////
            var bricks6Key = BlockPackController.Current.GetBlockKeyByName("Bricks 6");

            if (bricks6Key == -1)
            {
                Debug.LogError("Failed to find 'Bricks 6'");
                return null;
            }

            var wood2Key = BlockPackController.Current.GetBlockKeyByName("Wood 2");

            if (wood2Key == -1)
            {
                Debug.LogError("Failed to find 'Wood 2'");
                return null;
            }

            // Three layers, y 1 to 3, of Bricks 6 form a U at the z 0 edge: a back wall across x 5
            // to 10 at z 0 and side walls at x 5 and x 10 for z 1 and 2. The Wood 2 row at y 1, z
            // 2 then spans x 6 to 9 between the side walls.
            for (var i = 0; i < 3; i++)
            {
                //// north wall
                bp.AddBlock(bricks6Key, 5, 1 + i, 0);
                bp.AddBlock(bricks6Key, 6, 1 + i, 0);
                bp.AddBlock(bricks6Key, 7, 1 + i, 0);
                bp.AddBlock(bricks6Key, 8, 1 + i, 0);
                bp.AddBlock(bricks6Key, 9, 1 + i, 0);
                bp.AddBlock(bricks6Key, 10, 1 + i, 0);

                //// east wall
                bp.AddBlock(bricks6Key, 5, 1 + i, 1);
                bp.AddBlock(bricks6Key, 5, 1 + i, 2);

                ////// west wall
                bp.AddBlock(bricks6Key, 10, 1 + i, 1);
                bp.AddBlock(bricks6Key, 10, 1 + i, 2);
            }

            bp.AddBlock(wood2Key, 6, 1, 2);
            bp.AddBlock(wood2Key, 7, 1, 2);
            bp.AddBlock(wood2Key, 8, 1, 2);
            bp.AddBlock(wood2Key, 9, 1, 2);

            ////
            //// Outer Walls Top
            ////
            for (var i = 0; i < 4; i++)
            {
                //// north wall top
                bp.AddBlock(wall15Key, 5, 4, i);
                // The roof is a Wall 15 slab at y 4 over x 5 to 10 for z 0 to 3, one row deeper
                // than the walls. The two cups stand at y 4 just in front of it, at z 4.
                bp.AddBlock(wall15Key, 6, 4, i);
                bp.AddBlock(wall15Key, 7, 4, i);
                bp.AddBlock(wall15Key, 8, 4, i);
                bp.AddBlock(wall15Key, 9, 4, i);
                bp.AddBlock(wall15Key, 10, 4, i);
            }

            rotatedFace = RotatedCubeFaceSelector.UpRight;

            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.WineCupSmall, 7, 4, 4, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.WineCupSmall, 8, 4, 4, rotatedFace);

            ////
            //// Building second floor
            ////

            var marble1Key = BlockPackController.Current.GetBlockKeyByName("Marble 1");

            // All five names used by the second building are resolved before any of its blocks are
            // added, so a missing one stops the build before this part begins.
            if (marble1Key == -1)
            {
                Debug.LogError("Failed to find 'Marble 1'");
                return null;
            }

            var wood4Key = BlockPackController.Current.GetBlockKeyByName("Wood 4");

            if (wood4Key == -1)
            {
                Debug.LogError("Failed to find 'Wood 4'");
                return null;
            }

            var wall5Key = BlockPackController.Current.GetBlockKeyByName("Wall 5");

            if (wall5Key == -1)
            {
                Debug.LogError("Failed to find 'Wall 5'");
                return null;
            }

            var wood8Key = BlockPackController.Current.GetBlockKeyByName("Wood 8");

            if (wood8Key == -1)
            {
                Debug.LogError("Failed to find 'Wood 8'");
                return null;
            }

            var wall14Key = BlockPackController.Current.GetBlockKeyByName("Wall 14");

            if (wall14Key == -1)
            {
                Debug.LogError("Failed to find 'Wall 14'");
                return null;
            }

            ////// floor
            for (var x = 12; x <= 15; x++)
            {
                // The second building stands on a Wood 4 floor at y 0 covering x 12 to 15 and z 5
                // to 10.
                for (var z = 5; z <= 10; z++)
                {
                    bp.AddBlock(wood4Key, x, 0, z);
                }
            }

            //// cube pillars
            //// center cube pillar
            for (var i = 0; i < 4; i++)
            {
                // A full Bricks 7 back wall at x 15 across z 5 to 10, four layers high, y 1 to 4.
                bp.AddBlock(bricks7Key, 15, 1 + i, 5);
                bp.AddBlock(bricks7Key, 15, 1 + i, 6);
                bp.AddBlock(bricks7Key, 15, 1 + i, 7);
                bp.AddBlock(bricks7Key, 15, 1 + i, 8);
                bp.AddBlock(bricks7Key, 15, 1 + i, 9);
                bp.AddBlock(bricks7Key, 15, 1 + i, 10);
            }

            //// left and right cube pillar
            for (var i = 0; i < 4; i++)
            {
                // Shorter walls of the same height at x 13 and 14 on the z 5 and z 10 edges.
                bp.AddBlock(bricks7Key, 14, 1 + i, 5);
                bp.AddBlock(bricks7Key, 13, 1 + i, 5);

                bp.AddBlock(bricks7Key, 14, 1 + i, 10);
                bp.AddBlock(bricks7Key, 13, 1 + i, 10);
            }

            //// end statues

            rotatedFace = RotatedCubeFaceSelector.Default;

            // Each front edge, z 5 and z 10, ends in two posts four layers high. At x 12 there is
            // a marble base, two statue items and a brick cap; at x 11 there are three marble
            // blocks and a brick cap.
            bp.AddBlock(marble1Key, 12, 1, 5);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.StatueTorchHoldingSmallOnePieceRight, 12, 2, 5);//// face backwards
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.StatueTorchHoldingSmallOnePieceRight, 12, 3, 5);//// face backwards
            bp.AddBlock(bricks7Key, 12, 4, 5);


            bp.AddBlock(marble1Key, 11, 1, 5);

            bp.AddBlock(marble1Key, 11, 2, 5);

            bp.AddBlock(marble1Key, 11, 3, 5);

            bp.AddBlock(bricks7Key, 11, 4, 5);


            bp.AddBlock(marble1Key, 12, 1, 10);

            ////
            ////  Statue's back to door - reuse "default" rotated face selector
            ////
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.StatueTorchHoldingSmallOnePieceRight, 12, 2, 10); //// face backwards
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.StatueTorchHoldingSmallOnePieceRight, 12, 3, 10); //// face backwards
            bp.AddBlock(bricks7Key, 12, 4, 10);


            bp.AddBlock(marble1Key, 11, 1, 10);

            bp.AddBlock(marble1Key, 11, 2, 10);

            bp.AddBlock(marble1Key, 11, 3, 10);

            bp.AddBlock(bricks7Key, 11, 4, 10);

            for (var i = 0; i <= 2; i++)
            {
                for (var x = 11; x <= 15; x++)
                {
                    // This is the gable roof. For i from 0 to 2, each row rises one layer and
                    // steps one cell inward from both edges: y 5 at z 5 and 10, y 6 at z 6 and 9,
                    // and the ridge at y 7 on z 7 and 8, all across x 11 to 15. The two blocks
                    // below extend the ridge to x 10.
                    bp.AddBlock(wall14Key, x, 5 + i, 5 + i);
                    bp.AddBlock(wall14Key, x, 5 + i, 10 - i);
                }
            }

            bp.AddBlock(wall14Key, 10, 7, 8);
            bp.AddBlock(wall14Key, 10, 7, 7);

            ////
            ////  Center high level shelf
            ////
            bp.AddBlock(wall14Key, 15, 5, 6);
            // Wall 14 blocks at x 15 between the roof slopes, from y 5 to 7, narrowing upward as
            // the slopes do.
            bp.AddBlock(wall14Key, 15, 5, 7);
            bp.AddBlock(wall14Key, 15, 5, 8);
            bp.AddBlock(wall14Key, 15, 5, 9);

            bp.AddBlock(wall14Key, 15, 6, 6);
            bp.AddBlock(wall14Key, 15, 6, 7);
            bp.AddBlock(wall14Key, 15, 6, 8);
            bp.AddBlock(wall14Key, 15, 6, 9);

            bp.AddBlock(wall14Key, 15, 7, 7);
            bp.AddBlock(wall14Key, 15, 7, 8);

            //// back deck 
            for (var x = 11; x < 15; x++)
            {
                // A Wall 5 deck at y 5 over x 11 to 14 and z 6 to 9, with a narrower layer at y 6
                // on z 7 and 8 under the ridge.
                bp.AddBlock(wall5Key, x, 5, 6);
                bp.AddBlock(wall5Key, x, 5, 7);
                bp.AddBlock(wall5Key, x, 5, 8);
                bp.AddBlock(wall5Key, x, 5, 9);
            }

            for (var x = 11; x < 15; x++)
            {
                bp.AddBlock(wall5Key, x, 6, 7);
                bp.AddBlock(wall5Key, x, 6, 8);
            }

            ////
            //// Building bar and terrain items
            ////

            //// back bar
            bp.AddBlock(wood8Key, 14, 3, 6);  //// Big Bottle
            // A Wood 8 shelf at x 14, y 3, z 6 to 9. One bottle item stands on each of its cells
            // at y 4.
            bp.AddBlock(wood8Key, 14, 3, 7);  //// Medium Bottle
            bp.AddBlock(wood8Key, 14, 3, 8);  //// Wine Bottle
            bp.AddBlock(wood8Key, 14, 3, 9);  //// Medium Bottle

            //// back bar terrain items
            rotatedFace = RotatedCubeFaceSelector.UpRight;

            // Every bar item, back shelf and front counter alike, uses the UpRight rotation set
            // just above.
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.MetalBottleTwoPiece, 14, 4, 6, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BottleWhole, 14, 4, 7, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.DarkWineBottleWhole, 14, 4, 8, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BottleWhole, 14, 4, 9, rotatedFace);

            //// front bar terrain items
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.StoolCushioned, 12, 1, 6, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.Stool, 12, 1, 7, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.DarkWineBottleWhole, 11, 1, 6, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BottleWhole, 14, 1, 6, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.DarkWineBottleWhole, 14, 1, 7, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.BottleWhole, 14, 1, 8, rotatedFace);
            bp.AddTerrainItem(TerrainItems.TerrainItemTypes.MetalBottleTwoPiece, 14, 1, 9, rotatedFace);

            ////
            //// Add NPCs
            ////
            //// shopkeeper
            bp.NPCs.Add(new NPCDescriptor(new Vector3(8, 2, 1), NPCClassTypes.Shopkeeper, AvatarTypes.Shopkeeper));

            //// Librarian - rotated via RotatedCubeFaceSelector.UpLeft axis
            bp.NPCs.Add(new NPCDescriptor(new Vector3(13, 2, 8), NPCClassTypes.Librarian, AvatarTypes.Librarian, RotatedCubeFaceSelector.UpLeft.Axis));

            //// VillageMayor
            bp.NPCs.Add(new NPCDescriptor(new Vector3(4, 2, 8), NPCClassTypes.VillageMayor, AvatarTypes.VillageMayor));

            //// PixBot
            bp.NPCs.Add(new NPCDescriptor(new Vector3(3, 7, 9), NPCClassTypes.PixBot, AvatarTypes.PixBot));

            ////
            //// Add Items
            ////
            bp.Items.Add(new ItemDescriptor(new Vector3(12, 1, 11), "Treasure Chest - Common"));

            // The NPCs and the chest are added to the descriptor's own lists as pattern-space
            // positions. Only the Librarian gets a facing, taken from UpLeft's axis.
            return bp;
        }
    }
}
