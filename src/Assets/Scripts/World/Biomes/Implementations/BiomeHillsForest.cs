/*
 * Supplies the forested hills biome: a wetter weather table, a height map from the world's shared
 * terrain noise, a block key for each voxel, and dense random tree and plant placement. The
 * constructor fills the weather list and sets the block keys to -1. Init then resolves the keys by
 * name from BlockPackController.Current and must run before blocks are asked for. GetBlockKey
 * chooses by height bands above WorldController.Current.WaterLevelYPos and by one draw from
 * WorldController.RandomNext per call. Its middle band's upper edge is drawn again each time, so
 * band edges are ragged rather than flat.
 */
using UnityEngine;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
    public class BiomeHillsForest : IBiome
    {
        #region Fields

        private Generation.PerlinNoiseFBM _textureDistributionFBM;
        private List<WeatherStateDescriptor> _weatherPatterns;

        /// <summary>
        /// Block keys resolved by name in GetBlockKeys; -1 means not yet resolved or not found, and
        /// GetBlockKey returns that -1 as is.
        /// </summary>
        private int Grass11;
        private int Grass13;
        private int Grass4;
        private int Grass7;
        private int Sand1;
        private int Grass14;
        private int Grass15;
        private int Grass12;

        #endregion

        #region Constructors

        public BiomeHillsForest()
        {
            List<WeatherStateDescriptor> newWeatherPatterns = new List<WeatherStateDescriptor>();

            // Two pairs of rows, each pair sharing the same two integers, with floats adding to 1
            // (0.7 + 0.3).
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 0, 12, 0.7f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 0, 12, 0.3f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 12, 00, 0.7f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 12, 00, 0.3f));

            WeatherPatterns = newWeatherPatterns;

            // init the var's
            Grass11 = -1;
            Grass13 = -1;
            Grass4 = -1;
            Grass7 = -1;
            Sand1 = -1;
            Grass14 = -1;
            Grass15 = -1;
            Grass12 = -1;
        }

        #endregion

        #region Properties

        public BiomeTypes Type
        {
            get { return BiomeTypes.HillsForest; }
        }
        
        public string WaterMeshObjectPoolName
        {
            get { return "chunkwater"; }
        }

        public bool ShouldBuildBlocksOnWaterLine
        {
            get { return false; }
        }

        public int WaterLineBlockKey
        {
            // -1 goes with ShouldBuildBlocksOnWaterLine returning false.
            get { return -1; }
        }

        private Generation.PerlinNoiseFBM TextureDistributionFBM
        {
            get { return _textureDistributionFBM; }
            set { _textureDistributionFBM = value; }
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
            // Init must come before GetBlockKey, since the keys stay -1 until GetBlockKeys runs;
            // that call dereferences BlockPackController.Current.
            TextureDistributionFBM = new Generation.PerlinNoiseFBM();
            TextureDistributionFBM.Init();

            this.GetBlockKeys();
        }

        /// <summary>
        /// Generates the map.
        /// </summary>
        public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
        {
            // Same terrain noise call and settings as the hills biome.
            WorldController.Current.PerlinNoiseTerrain.Generate(map, width, height, chunkX, chunkZ, 8, 0.65f, 1.75f);
        }

        public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
        {
            // The draw range here is 1500 while thresholds stop at 800, so the fall-through
            // choices get the larger share; e.g. under the surface, draws under 300 give Grass14,
            // about 1 in 5 if draws spread evenly.
            int rand = WorldController.RandomNext(1500);

            // The layer just above water is tested first, so it gets Grass7 even below
            // surfaceYPos; lower layers get Sand1.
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
                return (rand < 300) ? Grass14 : Grass15;
            }
            else
            {
                // Lowest surface band, up to 6 above water: draws up to 300 give Grass11, the rest
                // Grass13.
                if (y <= (WorldController.Current.WaterLevelYPos + 6))
                {
                    if (rand <= 300)
                    {
                        return Grass11;
                    }
                    else
                    {
                        return Grass13;
                    }
                }
                else if (y <= (WorldController.Current.WaterLevelYPos + (WorldController.RandomNext(40, 42))))
                {
                    // Middle band, whose upper edge is drawn per call from RandomNext(40, 42):
                    // draws up to 100 give Grass11, 101 to 800 give Grass13, and higher draws give
                    // Grass4; e.g. rand = 1000 gives Grass4.
                    if (rand <= 100)
                    {
                        return Grass11;
                    }
                    else if (rand <= 800)
                    {
                        return Grass13;
                    }
                    else
                    {
                        return Grass4;
                    }
                }
                else
                {
                    // Above the middle band, every block is Grass12.
                    return Grass12;
                }
            }
        }
        
        public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItems.TerrainItemTypes type)
        {
            // Above water, a draw up to 20 gives Tree7, 21 to 30 Tree2, 31 to 40 Tree8, 41 to 50
            // Tree1, 51 to 300 a plant, and above 300 nothing.
            int rnd = WorldController.RandomNext(1000);

            if (y > WorldController.Current.WaterLevelYPos)
            {
                if (rnd <= 20)
                {
                    type = TerrainItems.TerrainItemTypes.Tree7;
                    return true;
                }
                else if (rnd <= 30)
                {
                    type = TerrainItems.TerrainItemTypes.Tree2;
                    return true;
                }
                else if (rnd <= 40)
                {
                    type = TerrainItems.TerrainItemTypes.Tree8;
                    return true;
                }
                else if (rnd <= 50)
                {
                    type = TerrainItems.TerrainItemTypes.Tree1;
                    return true;
                }
                else if (rnd <= 300)
                {
                    int r = WorldController.RandomNext(200);
                    // r is drawn from RandomNext(200): bushes take bands 10 wide up to 30, grasses
                    // take bands 30 wide up to 120, and anything above 120 gives Fern1; e.g. r =
                    // 75 gives Grass3 and r = 150 gives Fern1.
                    type = r <= 10 ? TerrainItems.TerrainItemTypes.Bush1 :
                        r <= 20 ? TerrainItems.TerrainItemTypes.Bush2 :
                        r <= 30 ? TerrainItems.TerrainItemTypes.Bush4 :
                        r <= 60 ? TerrainItems.TerrainItemTypes.Grass2 :
                        r <= 90 ? TerrainItems.TerrainItemTypes.Grass3 :
                        r <= 120 ? TerrainItems.TerrainItemTypes.Grass5 : TerrainItems.TerrainItemTypes.Fern1;
                    return true;
                }
            }
            else if (y <= WorldController.Current.WaterLevelYPos && rnd <= 200)
            {
                // At or below water, draws up to 200 place Grass1 when r is up to 5 and Grass4
                // otherwise.
                int r = WorldController.RandomNext(10);
                type = r <= 5 ? TerrainItems.TerrainItemTypes.Grass1 : TerrainItems.TerrainItemTypes.Grass4;
                return true;
            }

            // Returning false leaves type as the caller passed it in.
            return false;
        }

        /// <summary>
        /// Each missing name only logs an error and leaves -1 in its field, so generation continues
        /// with -1 for that block.
        /// </summary>
        private void GetBlockKeys()
        {
            // Initialise the blocks
            this.Grass11 = BlockPackController.Current.GetBlockKeyByName("Grass 11");

            if (this.Grass11 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 11'");
            }

            this.Grass4 = BlockPackController.Current.GetBlockKeyByName("Grass 4");

            if (this.Grass4 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 4'");
            }

            this.Grass13 = BlockPackController.Current.GetBlockKeyByName("Grass 13");

            if (this.Grass13 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 13'");
            }

            this.Grass7 = BlockPackController.Current.GetBlockKeyByName("Grass 7");

            if (this.Grass7 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 7'");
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

            this.Grass12 = BlockPackController.Current.GetBlockKeyByName("Grass 12");

            if (this.Grass12 == -1)
            {
                Debug.LogError("Failed to find block 'Grass 12'");
            }
        }

        #endregion
    }
}
