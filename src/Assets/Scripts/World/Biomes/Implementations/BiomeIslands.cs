using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.Generation;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
    /// <summary>
    /// Island biome whose blocks and items depend on height relative to
    /// WorldController.Current.WaterLevelYPos. Init must run before GetBlockKey or GetTerrainType.
    /// Until then the noise layer is null and every block key is -1.
    /// </summary>
    public class BiomeIslands : IBiome
    {
        private PerlinNoiseFBM _grassDistributionFBM = null;
        private List<WeatherStateDescriptor> _weatherPatterns = null;

        private int Grass1;
        private int Grass2;
        private int Grass9;
        private int Grass14;
        private int Grass15;
        private int Grass7;
        private int Sand1;

        public BiomeIslands()
            : base()
        {
            _weatherPatterns = new List<WeatherStateDescriptor>();
            // Entries that share the same two range values split 0.2 Raining and 0.8 Sunny, which
            // sums to 1.0. The last range has a single Sunny entry at 1.0.
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 0, 14, 0.2f));
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 0, 14, 0.8f));
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 14, 18, 0.2f));
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 14, 18, 0.8f));
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 18, 0, 1.0f));

            // -1 is the not-found value GetBlockKeys checks for. A block that never resolves keeps
            // it, and GetBlockKey returns it unchanged.
            Grass1 = -1;
            Grass2 = -1;
            Grass9 = -1;
            Grass14 = -1;
            Grass15 = -1;
            Grass7 = -1;
            Sand1 = -1;
        }

        #region Properties...

        /// <summary>
		/// Gets the type of the biome.
		/// </summary>
		public BiomeTypes Type { get { return BiomeTypes.Islands; } }

        /// <summary>
		/// Gets the name of the water mesh object pool to use when generating chunk water meshes for this biome.
		/// </summary>
		public string WaterMeshObjectPoolName { get { return "chunkwater"; } }

        /// <summary>
        /// Should the biome BuildChunkLiquidMesh() function also generate a ChunkBlockMesh (dirt/sand/etc) below a ChunkWaterMesh
        /// when the xyz pos is the same level of the waters surface.
        /// </summary>
        public bool ShouldBuildBlocksOnWaterLine { get { return false; } }

        /// <summary>
		/// Gets the key of the block representing the surface water line, so that the
		/// terrain under the liquid can be generated (to fill the gap showing under the water at the waterline).
		/// </summary>
		public int WaterLineBlockKey { get { return -1; } }

        /// <summary>
        /// The noise layer used to distribute the surface grass blocks.
        /// </summary>
        private PerlinNoiseFBM GrassDistributionFBM { get => _grassDistributionFBM; set => _grassDistributionFBM = value; }

        /// <summary>
        /// Gets a list of weather states and chances for those states, for this biome.
        /// </summary>
        public List<WeatherStateDescriptor> WeatherPatterns { get => _weatherPatterns; set => _weatherPatterns = value; }

        #endregion
        #region Interface Implementations...

        /// <summary>
        /// Called when the biome is initially registered/added.
        /// </summary>
        public void Init()
        {
            GrassDistributionFBM = new PerlinNoiseFBM();
            GrassDistributionFBM.Init();

            GetBlockKeys();
        }

        /// <summary>
        ///  Generates a single chunk's land map.
        /// </summary>
        public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
        {
            // Land shape comes from the shared PerlinNoiseBiome layer. The last three arguments
            // follow the same order as the per-block GrassDistributionFBM call.
            WorldController.Current.PerlinNoiseBiome.Generate
            (
                map,
                width,
                height,
                chunkX,
                chunkZ,
                8,
                0.65f,
                1.75f
            );
        }

        /// <summary>
        /// The two water-level checks come first. So a block one above WaterLevelYPos is always
        /// Grass7 and anything at or below it is Sand1, even beneath surfaceYPos.
        /// </summary>
        public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
        {
            if (y == WorldController.Current.WaterLevelYPos + 1)
            {
                // Just above sea level, 0 level...

                return Grass7;
            }
            else if (y <= WorldController.Current.WaterLevelYPos)
            {
                // Under the water...

                return Sand1;
            }

            // Reached only above WaterLevelYPos + 1. A fresh draw per block gives a speckled mix;
            // if RandomNext(10) yields 0 to 9, 3 blocks in 10 are Grass14.
            if (y < surfaceYPos)
            {
                // Under/ground level....

                float t = WorldController.RandomNext(10);

                // Build a very few areas of rocky earth..
                return t < 3 ? Grass14 : Grass15;
            }

            // A 1x1 map samples the noise at a single point.
            float[][] pattern = new float[1][];
            pattern[0] = new float[1];

            // Sampling at world coordinates keeps the pattern continuous across chunk borders. For
            // example, chunkX 2 and x 5 sample at 2 * ChunkSizeX + 5.
            GrassDistributionFBM.Generate(pattern, 1, 1, (chunkX * Chunk.ChunkSizeX) + x, (chunkZ * Chunk.ChunkSizeZ) + z, 16, 0.55f, 2.2f);

            float simplex = pattern[0][0];

            // Below -0.3 gives Grass9, from -0.3 up to 0.5 gives Grass1, and 0.5 or more gives
            // Grass2. For example, 0.1 gives Grass1.
            if (simplex < -0.3f)
            {
                return Grass9;
            }
            else if (simplex < 0.5f)
            {
                return Grass1;
            }
            else
            {
                return Grass2;
            }
        }

        /// <summary>
        /// Returns false and leaves type untouched when nothing is placed.
        /// </summary>
        public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItemTypes type)
        {
            // Drawn once per call and shared by both branches.
            int val = WorldController.RandomNext(1000);

            // Land bands are cumulative: val up to 1 gives Tree2, exactly 2 gives Tree1, 3 to 30 a
            // grass or bush, and above 30 nothing.
            if (y > WorldController.Current.WaterLevelYPos) // Start building 0 level...
            {
                // On land, 0 level and above..

                if (val <= 1)
                {
                    type = TerrainItemTypes.Tree2;

                    return true;
                }
                else if (val <= 2)
                {
                    type = TerrainItemTypes.Tree1;

                    return true;
                }
                else if (val <= 30)
                {
                    // A second draw picks among six items in steps of 10; anything above 50 gives
                    // Bush4.
                    int subVal = WorldController.RandomNext(60);

                    if (subVal <= 10)
                    {
                        type = TerrainItemTypes.Grass2;
                    }
                    else if (subVal <= 20)
                    {
                        type = TerrainItemTypes.Grass3;
                    }
                    else if (subVal <= 30)
                    {
                        type = TerrainItemTypes.Grass5;
                    }
                    else if (subVal <= 40)
                    {
                        type = TerrainItemTypes.Bush1;
                    }
                    else if (subVal <= 50)
                    {
                        type = TerrainItemTypes.Bush2;
                    }
                    else
                    {
                        type = TerrainItemTypes.Bush4;
                    }

                    return true;
                }
            }
            else if (y <= WorldController.Current.WaterLevelYPos && val <= 200)
            {
                // Under the water / below 0 level...

                int subVal = WorldController.RandomNext(10);

                // Reached only when val is at most 200. subVal up to 5 gives Grass1, higher gives
                // Grass4.
                type = subVal <= 5 ? TerrainItemTypes.Grass1 : TerrainItemTypes.Grass4;

                return true;
           }

            return false;
        }

        #endregion
        #region Private Functions...

        /// <summary>
        /// A missing block only logs an error; its key stays -1 and generation carries on with it.
        /// </summary>
        private void GetBlockKeys()
        {
            Grass1 = BlockPackController.Current.GetBlockKeyByName("Grass 1");
            if (Grass1 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 1'");
            }
            Grass2 = BlockPackController.Current.GetBlockKeyByName("Grass 2");
            if (Grass2 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 2'");
            }

            Grass7 = BlockPackController.Current.GetBlockKeyByName("Grass 7");
            if (Grass7 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 7'");
            }

            Grass9 = BlockPackController.Current.GetBlockKeyByName("Grass 9");
            if (Grass9 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 9'");
            }

            Grass14 = BlockPackController.Current.GetBlockKeyByName("Grass 14");
            if (Grass14 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 14'");
            }

            Grass15 = BlockPackController.Current.GetBlockKeyByName("Grass 15");
            if (Grass15 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 15'");
            }

            Sand1 = BlockPackController.Current.GetBlockKeyByName("Sand 1");
            if (Sand1 == -1)
            {
                Debug.LogError("Failed to find block 'Sand 1'");
            }
        }

        #endregion
    }
}
