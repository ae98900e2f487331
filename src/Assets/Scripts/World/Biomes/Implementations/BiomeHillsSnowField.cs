/*
 * Supplies the snowy hills biome: a weather table, a height map from the world's shared terrain
 * noise, snow block keys chosen by height bands and random draws, and sparse tree and bush
 * placement. The constructor fills the weather list and sets the block keys to -1. Init must run
 * before use, since it resolves those keys by name from BlockPackController.Current. Unlike the
 * other hills biomes, it asks for blocks on the water line and supplies Snow4 for them through
 * WaterLineBlockKey, so that property also depends on Init.
 */
using UnityEngine;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
    public class BiomeHillsSnowField : IBiome
    {
        #region Fields

        private Generation.PerlinNoiseFBM _textureDistributionFBM;
        private List<WeatherStateDescriptor> _weatherPatterns;

        /// <summary>
        /// Block keys resolved by name in GetBlockKeys; -1 means not yet resolved or not found, and
        /// is returned as is.
        /// </summary>
        private int Snow1;
        private int Snow6;
        private int Snow5;
        private int Snow4;
        private int Snow7;

        #endregion

        #region Constructors

        public BiomeHillsSnowField()
        {
            List<WeatherStateDescriptor> newWeatherPatterns = new List<WeatherStateDescriptor>();

            // Two pairs of rows sharing the same two integers, with floats adding to 1 (0.3 + 0.7,
            // then 0.2 + 0.8).
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 0, 12, 0.3f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 0, 12, 0.7f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 12, 00, 0.2f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 12, 00, 0.8f));

            WeatherPatterns = newWeatherPatterns;

            // init the var's
            Snow1 = -1;
            Snow6 = -1;
            Snow5 = -1;
            Snow4 = -1;
            Snow7 = -1;
        }

        #endregion

        #region Properties

        public BiomeTypes Type
        {
            get { return BiomeTypes.HillsSnowField; }
        }

        public string WaterMeshObjectPoolName
        {
            get { return "chunkwater"; }
        }

        public bool ShouldBuildBlocksOnWaterLine
        {
            // True here, paired with WaterLineBlockKey below, so water-line blocks are requested
            // for this biome.
            get { return true; }
        }

        public int WaterLineBlockKey
        {
            // Snow4 is -1 until Init has run GetBlockKeys, so reading this earlier yields -1.
            get { return this.Snow4; }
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
            // Init must come before GetBlockKey and WaterLineBlockKey; GetBlockKeys dereferences
            // BlockPackController.Current.
            TextureDistributionFBM = new Generation.PerlinNoiseFBM();
            TextureDistributionFBM.Init();

            this.GetBlockKeys();
        }

        /// <summary>
        /// Generates the map.
        /// </summary>
        public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
        {
            // Same terrain noise call and settings as the other hills biomes.
            WorldController.Current.PerlinNoiseTerrain.Generate(map, width, height, chunkX, chunkZ, 8, 0.65f, 1.75f);
        }

        public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
        {
            // Drawn once per call and reused by whichever band runs.
            int rand = WorldController.RandomNext(1000);

            // There is no below-surface branch, so blocks under the surface follow the same height
            // bands as the top layer; the layer just above water is Snow5, and lower layers are
            // Snow4.
            if (y == (WorldController.Current.WaterLevelYPos + 1))
            {
                return Snow5;
            }
            else if (y <= WorldController.Current.WaterLevelYPos)
            {
                return Snow4;
            }
            else
            {
                // Lowest band, up to 6 above water: draws up to 300 give Snow6, the rest Snow1.
                if (y <= (WorldController.Current.WaterLevelYPos + 6))
                {
                    if (rand <= 300)
                    {
                        return Snow6;
                    }
                    else
                    {
                        return Snow1;
                    }
                }
                else if (y <= (WorldController.Current.WaterLevelYPos + (WorldController.RandomNext(40, 42))))
                {
                    // Middle band, whose upper edge is drawn per call from RandomNext(40, 42):
                    // draws up to 100 give Snow7, 101 to 200 Snow6, and the rest Snow1.
                    if (rand <= 100)
                    {
                        return Snow7;
                    }
                    else if (rand <= 200)
                    {
                        return Snow6;
                    }
                    else
                    {
                        return Snow1;
                    }
                }
                else
                {
                    // Above the middle band, every block is Snow1.
                    return Snow1;
                }
            }
        }
        
        public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItems.TerrainItemTypes type)
        {
            int rnd = WorldController.RandomNext(1000);

            if (y > WorldController.Current.WaterLevelYPos)
            {
                // Above water, a draw up to 2 gives Tree3, 3 or 4 gives Tree4, 5 to 60 a snow
                // bush, and above 60 nothing.
                if (rnd <= 2)
                {
                    type = TerrainItems.TerrainItemTypes.Tree3;
                    return true;
                }
                else if (rnd <= 4)
                {
                    type = TerrainItems.TerrainItemTypes.Tree4;
                    return true;
                }
                else if (rnd <= 60)
                {
                    int r = WorldController.RandomNext(30);
                    // r from RandomNext(30) picks the bush: up to 10 gives Bush1Snow, 11 to 20
                    // Bush2Snow, and higher Bush4Snow.
                    type = r <= 10 ? TerrainItems.TerrainItemTypes.Bush1Snow :
                        r <= 20 ? TerrainItems.TerrainItemTypes.Bush2Snow :
                        TerrainItems.TerrainItemTypes.Bush4Snow;
                    return true;
                }
            }

            // At or below water nothing is placed, and type keeps the value the caller passed in.
            return false;
        }

        /// <summary>
        /// Each missing name only logs an error and leaves -1 in its field, so generation continues
        /// with -1 for that block.
        /// </summary>
        private void GetBlockKeys()
        {
            // Initialise the blocks
            this.Snow1 = BlockPackController.Current.GetBlockKeyByName("Snow 1");

            if (this.Snow1 == -1)
            {
                Debug.LogError("Failed to find block 'Snow 1'");
            }

            this.Snow4 = BlockPackController.Current.GetBlockKeyByName("Snow 4");

            if (this.Snow4 == -1)
            {
                Debug.LogError("Failed to find block 'Snow 4'");
            }

            this.Snow5 = BlockPackController.Current.GetBlockKeyByName("Snow 5");

            if (this.Snow5 == -1)
            {
                Debug.LogError("Failed to find block 'Snow 5'");
            }

            this.Snow6 = BlockPackController.Current.GetBlockKeyByName("Snow 6");

            if (this.Snow6 == -1)
            {
                Debug.LogError("Failed to find block 'Snow 6'");
            }

            this.Snow7 = BlockPackController.Current.GetBlockKeyByName("Snow 7");

            if (this.Snow7 == -1)
            {
                Debug.LogError("Failed to find block 'Snow 7'");
            }
        }

        #endregion
    }
}
