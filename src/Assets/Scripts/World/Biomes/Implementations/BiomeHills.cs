/*
 * Supplies the hills biome: a fixed weather table, a height map from the world's shared terrain
 * noise, a block key for each voxel, and random tree and plant placement. The constructor fills
 * the weather list and sets the block keys to -1. Init resolves the keys by name from
 * BlockPackController.Current, so it must run before blocks are asked for. GetBlockKey depends
 * only on height relative to WorldController.Current.WaterLevelYPos and on draws from
 * WorldController.RandomNext, not on x, z or chunk position, so surface blocks vary block by block
 * rather than in patches.
 */
using UnityEngine;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
    public class BiomeHills : IBiome
    {
        #region Fields

        private Generation.PerlinNoiseFBM _textureDistributionFBM;
        private List<WeatherStateDescriptor> _weatherPatterns;

        /// <summary>
        /// Block keys resolved by name in GetBlockKeys; -1 until then, or for good if the name is
        /// missing, and GetBlockKey returns that -1 as is.
        /// </summary>
        private int Grass1;
        private int Grass2;
        private int Grass7;
        private int Sand1;
        private int Grass14;
        private int Grass15;
        private int Rock4;

        #endregion

        #region Constructors

        public BiomeHills()
        {
            List<WeatherStateDescriptor> newWeatherPatterns = new List<WeatherStateDescriptor>();

            // Rows pair up on the same two integers with floats adding to 1 (0.2 + 0.8); the last
            // row stands alone with 1.
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 0, 14, 0.2f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 0, 14, 0.8f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 14, 18, 0.2f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 14, 18, 0.8f));
            newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 18, 00, 1f));

            WeatherPatterns = newWeatherPatterns;

            // init the var's
            Grass1 = -1;
            Grass2 = -1;
            Grass7 = -1;
            Sand1 = -1;
            Grass14 = -1;
            Grass15 = -1;
            Rock4 = -1;
        }

        #endregion

        #region Properties

        public BiomeTypes Type
        {
            get { return BiomeTypes.Hills; }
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
            // -1 goes with ShouldBuildBlocksOnWaterLine returning false, so no water-line block is
            // used.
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
            // Uses the terrain noise rather than the biome noise that grass land uses, with this
            // biome's own fixed settings.
            WorldController.Current.PerlinNoiseTerrain.Generate(map, width, height, chunkX, chunkZ, 8, 0.65f, 1.75f);
        }

        public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
        {
            // Drawn once per call and reused by whichever branch runs, so all thresholds below
            // compare the same value.
            int rand = WorldController.RandomNext(1000);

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
                // Below the surface, draws under 300 give Grass14 and the rest Grass15.
                return (rand < 300) ? Grass14 : Grass15;
            }
            else
            {
                // Lowest surface band, up to 6 above water: draws up to 300 give Grass1, the rest
                // Grass2.
                if (y <= (WorldController.Current.WaterLevelYPos + 6))
                {
                    if (rand <= 300)
                    {
                        return Grass1;
                    }
                    else
                    {
                        return Grass2;
                    }
                }
                else if (y <= (WorldController.Current.WaterLevelYPos + (WorldController.RandomNext(40, 42))))
                {
                    // The upper edge of this band is drawn again on each call from RandomNext(40,
                    // 42), so the grass-to-rock edge shifts from block to block. E.g. water at 20,
                    // y = 30 and an edge draw of 40: 30 is above 26 and at most 60, so rand up to
                    // 100 gives Rock4 and the rest Grass2.
                    if (rand <= 100)
                    {
                        return Rock4;
                    }
                    else
                    {
                        return Grass2;
                    }
                }
                else
                {
                    // Above the band, every block is Rock4.
                    return Rock4;
                }
            }
        }
        
        public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItems.TerrainItemTypes type)
        {
            // Above water, a draw up to 2 gives Tree2, 3 or 4 gives Tree1, 5 to 60 a plant, and
            // above 60 nothing.
            int rnd = WorldController.RandomNext(1000);

            if (y > WorldController.Current.WaterLevelYPos)
            {
                if (rnd <= 2)
                {
                    type = TerrainItems.TerrainItemTypes.Tree2;
                    return true;
                }
                else if (rnd <= 4)
                {
                    type = TerrainItems.TerrainItemTypes.Tree1;
                    return true;
                }
                else if (rnd <= 60)
                {
                    int r = WorldController.RandomNext(60);
                    // Same bands of r as grass land, but the top band gives Bush3; e.g. r = 25
                    // gives Grass5.
                    type = r <= 10 ? TerrainItems.TerrainItemTypes.Grass2 :
                        r <= 20 ? TerrainItems.TerrainItemTypes.Grass3 :
                        r <= 30 ? TerrainItems.TerrainItemTypes.Grass5 :
                        r <= 40 ? TerrainItems.TerrainItemTypes.Bush1 :
                        r <= 50 ? TerrainItems.TerrainItemTypes.Bush2 : TerrainItems.TerrainItemTypes.Bush3;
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
        /// Each missing name only logs an error and leaves -1 in its field, so generation goes on
        /// and later returns -1 for that block.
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

            this.Rock4 = BlockPackController.Current.GetBlockKeyByName("Rock 4");

            if (this.Rock4 == -1)
            {
                Debug.LogError("Failed to find block 'Rock 4'");
            }
        }

        #endregion
    }
}
