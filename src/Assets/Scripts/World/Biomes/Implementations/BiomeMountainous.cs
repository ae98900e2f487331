/*
 * Chooses the block and the surface decoration for each position in a mountain biome from its
 * height above the world water level and from random draws. Init must run first: it creates the
 * noise layer and looks up the block keys by name, and until then every key field holds -1.
 * GenerateMap fills a chunk's height map from the world's shared terrain noise. GetBlockKey then
 * sorts each y into bands running from sand through grass and rock to snow, and GetTerrainType
 * uses similar bands to pick bushes. The upper band edges are redrawn on every call, so the
 * borders between bands are ragged rather than flat.
 */
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.Generation;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
    public class BiomeMountainous : IBiome
    {
        private PerlinNoiseFBM _textureDistributionFBM = null;
        private List<WeatherStateDescriptor> _weatherPatterns = null;

        /// <summary>
        /// Block keys cached by Init through GetBlockKeys; -1 means the name was not found or Init
        /// has not run.
        /// </summary>
        private int Grass1;
        private int Grass2;
        private int Grass7;
        private int Sand1;
        private int Rock4;
        private int Rock6;
        private int Snow1;

        public BiomeMountainous()
            : base()
        {
            // Entries that share the same two integer arguments add up to a chance of 1.0: 0.2 +
            // 0.8 for the first pair, and 1.0 alone for each of the other two.
            _weatherPatterns = new List<WeatherStateDescriptor>();
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 0, 14, 0.2f));
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 0, 14, 0.8f));
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 14, 18, 1.0f));
            _weatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 18, 0, 1.0f));

			Grass1 = -1;
			Grass2 = -1;
			Grass7 = -1;
			Sand1 = -1;
            Rock4 = -1;
            Rock6 = -1;
            Snow1 = -1;
        }

        #region Properties...

        /// <summary>
		/// Gets the type of the biome.
		/// </summary>
		public BiomeTypes Type { get { return BiomeTypes.Mountainous; } }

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
        /// The noise layer for texture distribution.
        /// </summary>
        private PerlinNoiseFBM TextureDistributionFBM { get => _textureDistributionFBM; set => _textureDistributionFBM = value; }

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
            // A new noise layer is created on each Init, so calling Init again replaces the
            // previous layer.
            TextureDistributionFBM = new PerlinNoiseFBM();
            TextureDistributionFBM.Init();

            // Must follow the block pack being loaded, since each key is resolved by name from
            // BlockPackController.Current.
            GetBlockKeys();
        }

        /// <summary>
        ///  Generates a single chunk's land map.
        /// </summary>
        public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
        {
            // Uses the world's shared terrain noise rather than this biome's own layer, so the
            // heights are driven by the world's noise object with these three tuning arguments.
            WorldController.Current.PerlinNoiseTerrain.Generate
            (
                map,
                width,
                height,
                chunkX,
                chunkZ,
                8,
                1.05f,
                1.5f
            );
        }

        /// <summary>
        /// Bands are tested from the bottom up, and the first band that matches wins. With
        /// WaterLevelYPos = 10, y = 11 gives Grass7, y &lt;= 10 gives Sand1, y 12 to 14 gives
        /// grass, y 15 to 16 gives grass or Rock4, and higher levels give rock and then snow.
        /// </summary>
        public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
        {
            // Drawn once per call and reused by every band, so each band's split compares against
            // this same value.
            int val = WorldController.RandomNext(1500);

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

            // The lowest land band sits between the shore row and four blocks above the water
            // level; val <= 300 picks Grass1, and anything larger picks Grass2.
            if (y <= WorldController.Current.WaterLevelYPos + 4)
            {
                // Low elevation: Grass 1 or Grass 2

                if (val <= 300)
                {
                    return Grass1;
                }
                else 
                {
                    return Grass2;
                }
            }
            else if (y <= WorldController.Current.WaterLevelYPos + 6)
            {
                // High elevation: Grass 1, Grass 2 or Rock 4

                if (val <= 300)
                {
                    // In the band up to six blocks above the water, val <= 300 gives Grass1, 301
                    // to 450 gives Grass2, and everything above gives Rock4, so rock takes the
                    // largest share.
                    return Grass1;
                }
                else if (val <= 450)
                {
                    return Grass2;
                }
                else
                {
                    // The rest...

                    return Rock4;
                }
            }
            else if (y <= WorldController.Current.WaterLevelYPos + WorldController.RandomNext(19, 22))
            {
                // Elevation land
                // 100% Rock 4

                return Rock4;
            }
            else if (y <= WorldController.Current.WaterLevelYPos + WorldController.RandomNext(34, 38))
            {
                // Mountain: Rock 6 or Rock 4

                if (val <= 300)
                {
                    // Each of the two band tops above is drawn fresh per block, so a block at
                    // water + 21 can land in the solid Rock4 band on one call and in this mixed
                    // band on another; val <= 300 picks Rock6 here.
                    return Rock6; // Rock 6
                }
                else
                {
                    // The rest...

                    return Rock4;
                }
            }

            // Pristine white on top.

            return Snow1;
        }
        
        /// <summary>
        /// The checks run from the highest band down, and each band's lower edge is redrawn per
        /// call. A band whose thresholds val misses falls through to return false, leaving type
        /// unchanged, and positions at or below water + 1 never get an item.
        /// </summary>
        public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItemTypes type)
        {
            // Compared against every band's thresholds; for example, val = 150 in the high land
            // band gives Bush2, and val = 500 gives no item.
            int val = WorldController.RandomNext(1000);

            if (y > WorldController.Current.WaterLevelYPos + WorldController.RandomNext(35, 39))
            {
                // Snowy mountain bushes..

                if (val < 100)
                {
                    type = TerrainItemTypes.Bush1Snow;

                    return true;
                }
                else if (val < 300)
                {
                    type = TerrainItemTypes.Bush2Snow;

                    return true;
                }
                else if (val < 450)
                {
                    type = TerrainItemTypes.Bush3Snow;

                    return true;
                }
            }
            else if (y > WorldController.Current.WaterLevelYPos + WorldController.RandomNext(21, 25))
            {
                // Snowy high land bushes..

                if (val < 100)
                {
                    // Parity splits each threshold range between the two variants, so an even val
                    // gives the snowy bush and an odd val gives the plain one; for example, val =
                    // 42 gives Bush1Snow.
                    type = (val % 2 == 0) ? TerrainItemTypes.Bush1Snow : TerrainItemTypes.Bush1;

                    return true;
                }
                else if (val < 300)
                {
                    type = (val % 2 == 0) ? TerrainItemTypes.Bush2Snow : TerrainItemTypes.Bush2;

                    return true;
                }
                else if (val < 450)
                {
                    type = (val % 2 == 0) ? TerrainItemTypes.Bush3Snow : TerrainItemTypes.Bush3;

                    return true;
                }
            }
            else if (y > WorldController.Current.WaterLevelYPos + 4)
            {
                // High land bushes..

                if (val < 100)
                {
                    type = TerrainItemTypes.Bush1;

                    return true;
                }
                else if (val < 300)
                {
                    type = TerrainItemTypes.Bush2;

                    return true;
                }
                else if (val < 450)
                {
                    type = TerrainItemTypes.Bush3;

                    return true;
                }
            }
            else if (y > WorldController.Current.WaterLevelYPos + 1)
            {
                // On land, above the shore line..

                if (val < 30)
                {
                    // The band just above the shore has lower thresholds than the bands above it:
                    // val 0 to 29 gives Bush1, 30 to 99 gives Bush2, and 100 to 249 gives Bush3.
                    type = TerrainItemTypes.Bush1;

                    return true;
                }
                else if (val < 100)
                {
                    type = TerrainItemTypes.Bush2;

                    return true;
                }
                else if (val < 250)
                {
                    type = TerrainItemTypes.Bush3;

                    return true;
                }
            }

            return false;
        }

        #endregion
        #region Private Functions...

        /// <summary>
        /// A failed lookup only logs an error and leaves -1 in the field, and GetBlockKey returns
        /// that -1 unchanged for the positions that use it.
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

            Sand1 = BlockPackController.Current.GetBlockKeyByName("Sand 1");
            if (Sand1 == -1)
            {
                Debug.LogError("Failed to find block 'Sand 1'");
            }

            Rock4 = BlockPackController.Current.GetBlockKeyByName("Rock 4");
            if (Rock4 == -1)
            {
                Debug.LogError("Failed to find block 'Rock 4'");
            }

            Rock6 = BlockPackController.Current.GetBlockKeyByName("Rock 6");
            if (Rock6 == -1)
            {
                Debug.LogError("Failed to find block 'Rock 6'");
            }

            Snow1 = BlockPackController.Current.GetBlockKeyByName("Snow 1");
            if (Snow1 == -1)
            {
                Debug.LogError("Failed to find block 'Snow 1'");
            }
        }

        #endregion
    }
}
