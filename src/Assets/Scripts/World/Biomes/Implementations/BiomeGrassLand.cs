/*
 * Supplies the grass land biome: a fixed weather table, a height map from the world's shared biome
 * noise, a block key for each voxel, and random tree and plant placement. The constructor fills
 * the weather list and sets every block key to -1. Init must run before GetBlockKey, because it
 * creates the noise generator that surface blocks sample and looks up the block keys by name from
 * BlockPackController.Current. GetBlockKey picks a block by its height relative to
 * WorldController.Current.WaterLevelYPos. Only the top surface layer samples noise, at world
 * coordinates, so its pattern continues across chunk edges.
 */
using UnityEngine;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.Weather;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
    public class BiomeGrassLand : IBiome
    {
        #region Fields

        /// <summary>
        /// Noise source for the surface texture in GetBlockKey; it stays null until Init, so asking
        /// for a surface block before Init throws.
        /// </summary>
        private Generation.PerlinNoiseFBM _grassDistributionFBM;
        private List<WeatherStateDescriptor> _weatherPatterns;

        /// <summary>
        /// Block keys resolved by name in GetBlockKeys; -1 means not yet resolved or not found, and
        /// GetBlockKey hands that -1 back unchanged.
        /// </summary>
        private int Grass1;
        private int Grass2;
        private int Grass9;
        private int Grass14;
        private int Grass15;
        private int Grass7;
        private int Sand1;

        #endregion

        #region Constructors

        public BiomeGrassLand()
        {
            List<WeatherStateDescriptor> newWeatherPatterns = new List<WeatherStateDescriptor>();

            // Rows come in pairs that share the same two integers, with floats adding to 1 (0.2 +
            // 0.8); the last row stands alone with 1.
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 0, 14, 0.2f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 0, 14, 0.8f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 14, 18, 0.2f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 14, 18, 0.8f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 18, 00, 1f));

            WeatherPatterns = newWeatherPatterns;

            // init the var's
            Grass1 = -1;
            // Starting at -1, the same value a failed lookup leaves, so keys read before Init look
            // like failed lookups.
            Grass2 = -1;
            Grass9 = -1;
            Grass14 = -1;
            Grass15 = -1;
            Grass7 = -1;
            Sand1 = -1;
        }

        #endregion

        #region Properties

        public BiomeTypes Type
        {
            get { return BiomeTypes.GrassLand; }
        }

        public string WaterMeshObjectPoolName
        {
            get { return "chunkwater"; }
        }

        public bool ShouldBuildBlocksOnWaterLine
        {
            get { return false; }
        }

        /// <summary>
        /// No water-line block here; -1 goes together with ShouldBuildBlocksOnWaterLine returning
        /// false.
        /// </summary>
        public int WaterLineBlockKey
        {
            get { return -1; }
        }

        private Generation.PerlinNoiseFBM GrassDistributionFBM
        {
            get { return _grassDistributionFBM; }
            set { _grassDistributionFBM = value; }
        }

        public List<WeatherStateDescriptor> WeatherPatterns
        {
            get { return _weatherPatterns; }
            set { _weatherPatterns = value; }
        }

        #endregion

        #region Methods

        public void Init()
        {
            // The generator is built here rather than in the constructor, so it exists only after
            // Init; GetBlockKeys then dereferences BlockPackController.Current, which must be set
            // by then.
            GrassDistributionFBM = new Generation.PerlinNoiseFBM();
            GrassDistributionFBM.Init();

            this.GetBlockKeys();
        }

        /// <summary>
        /// Generates the map.
        /// </summary>
        public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
        {
            // Uses the world's shared biome noise, not this class's own generator; chunkX and
            // chunkZ are passed as chunk indices, unlike the world coordinates built in
            // GetBlockKey.
            WorldController.Current.PerlinNoiseBiome.Generate(map, width, height, chunkX, chunkZ, 16, 0.25f, 2.2f);
        }

        public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
        {
            // The layer just above water is tested first, so it gets Grass7 even when it lies
            // below surfaceYPos; e.g. with water at 20, y = 21 gives Grass7 and y = 20 or lower
            // gives Sand1.
            if (y == (WorldController.Current.WaterLevelYPos + 1))
            {
                return Grass7;
            }
            else if (y <= WorldController.Current.WaterLevelYPos)
            {
                return Sand1;
            }
            else if (y < surfaceYPos)
            {
                // Each block below the surface draws again: draws 0 to 2 give Grass14, 3 and up
                // give Grass15, about 3 in 10 if draws spread evenly over 0 to 9.
                return (WorldController.RandomNext(10) < 3) ? Grass14 : Grass15;
            }
            else
            {
                // A 1 by 1 buffer is allocated on every call so the generator yields one value for
                // this block.
                float[][] res = new float[1][];
                res[0] = new float[1];
                // Sample position is chunk index times chunk size plus the local offset; e.g.
                // chunkX = 2, x = 5 with a chunk size of 16 samples column 37.
                this.GrassDistributionFBM.Generate(res, 1, 1, (chunkX * Chunk.ChunkSizeX) + x, (chunkZ * Chunk.ChunkSizeZ) + z, 16, 0.55f, 2.2f);

                float pn = res[0][0];

                // Three bands by noise value: below -0.3 gives Grass9, -0.3 up to under 0.5 gives
                // Grass1, 0.5 and above gives Grass2; e.g. pn = 0.1 gives Grass1.
                if (pn < -0.3f)
                {
                    return Grass9;
                }
                else if (pn < 0.5f)
                {
                    return Grass1;
                }
                else
                {
                    return Grass2;
                }
            }
        }

        public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItems.TerrainItemTypes type)
        {
            // One draw decides whether anything is placed and which tree; a second draw picks the
            // plant kind.
            int rnd = WorldController.RandomNext(1000);

            if (y > WorldController.Current.WaterLevelYPos)
            {
                // Above water, a draw up to 1 gives Tree2, exactly 2 gives Tree1, 3 to 30 a small
                // plant, and above 30 nothing.
                if (rnd <= 1)
                {
                    type = TerrainItems.TerrainItemTypes.Tree2;
                    return true;
                }
                else if (rnd <= 2)
                {
                    type = TerrainItems.TerrainItemTypes.Tree1;
                    return true;
                }
                else if (rnd <= 30)
                {
                    int r = WorldController.RandomNext(60);
                    // Each band of r about 10 wide maps to one kind, tested in order; r = 45 gives
                    // Bush2, and r above 50 gives Bush4.
                    type = r <= 10 ? TerrainItems.TerrainItemTypes.Grass2 :
                        r <= 20 ? TerrainItems.TerrainItemTypes.Grass3 :
                        r <= 30 ? TerrainItems.TerrainItemTypes.Grass5 :
                        r <= 40 ? TerrainItems.TerrainItemTypes.Bush1 :
                        r <= 50 ? TerrainItems.TerrainItemTypes.Bush2 : TerrainItems.TerrainItemTypes.Bush4;
                    return true;
                }
            }
            else
            {
                if (y <= WorldController.Current.WaterLevelYPos && rnd <= 200)
                {
                    // At or below water, draws up to 200 place Grass1 when r is up to 5 and Grass4
                    // otherwise.
                    int r = WorldController.RandomNext(10);
                    type = r <= 5 ? TerrainItems.TerrainItemTypes.Grass1 : TerrainItems.TerrainItemTypes.Grass4;
                    return true;
                }
            }

            // Returning false leaves type as the caller passed it in.
            return false;
        }

        /// <summary>
        /// Looks up each key by its block pack name; a missing name only logs an error and leaves
        /// -1 in the field, so generation carries on and later returns -1 for that block.
        /// </summary>
        private void GetBlockKeys()
        {
            // Initialise the blocks
            this.Grass1 = BlockPackController.Current.GetBlockKeyByName("Grass 1");

            if (this.Grass1 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 1'");
            }

            this.Grass2 = BlockPackController.Current.GetBlockKeyByName("Grass 2");

            if (this.Grass2 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 2'");
            }

            this.Grass7 = BlockPackController.Current.GetBlockKeyByName("Grass 7");

            if (this.Grass7 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 7'");
            }

            this.Grass9 = BlockPackController.Current.GetBlockKeyByName("Grass 9");

            if (this.Grass9 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 9'");
            }

            this.Grass14 = BlockPackController.Current.GetBlockKeyByName("Grass 14");

            if (this.Grass14 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 14'");
            }

            this.Grass15 = BlockPackController.Current.GetBlockKeyByName("Grass 15");

            if (this.Grass15 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 15'");
            }

            this.Sand1 = BlockPackController.Current.GetBlockKeyByName("Sand 1");

            if (this.Sand1 == -1)
            {
                Debug.LogError("Failed to find block 'Sand 1'");
            }
        }

        #endregion
    }
}
