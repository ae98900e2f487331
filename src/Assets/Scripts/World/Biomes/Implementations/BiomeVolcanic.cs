using System;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.Generation;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;
using JalleNor.PixCraft.World.TypesOfBlocks;
using UnityEngine;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
	/// <summary>
	/// Volcanic biome
	/// </summary>
	public class BiomeVolcanic : IBiome
	{
        #region Data definition
        private PerlinNoiseFBM _textureDistributionFBM;
        private List<WeatherStateDescriptor> _weatherPatterns;
        #endregion

        #region Blocks
        /// <summary>
        /// Each key stays -1 until Init runs GetBlockKeys, and stays -1 if the pack has no block of
        /// that name; GetBlockKey then returns -1 for that band.
        /// </summary>
        int Lava3 = -1;
		int Lava4 = -1;
		int Lava5 = -1;
		int Lava1 = -1;
		int Lava2 = -1;
		int Lava6 = -1;
		int Lava7 = -1;
		#endregion

		#region Constructors
		/// <summary>
		/// Create weather conditions specific to this biome
		/// </summary>
		public BiomeVolcanic()
		{
			// Define weather states
			List<WeatherStateDescriptor> newWeatherPatterns = new List<WeatherStateDescriptor>();
			// The two entries over the same 0 to 14 range carry last values 0.2 and 0.8, which sum
			// to 1.0; each later range holds a single entry at 1.0.
			newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 0, 14, 0.2f));
			newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 0, 14, 0.8f));
			newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Raining, 14, 18, 1.0f));
			newWeatherPatterns.Add(new WeatherStateDescriptor(WeatherStates.Sunny, 18, 0, 1.0f));

			// Set the weather
			WeatherPatterns = newWeatherPatterns;
		}
		#endregion

		#region Properties 

		/// <summary>
		/// The type of biome
		/// </summary>
		public BiomeTypes Type
		{
			get
			{
				return BiomeTypes.Volcanic;
			}
		}

		/// <summary>
		/// Water mesh for this biome
		/// </summary>
		public string WaterMeshObjectPoolName
		{
			get
			{
				// This biome gives the lava pool name where a water mesh pool name is asked for.
				return "chunklava";
			}
		}

		/// <summary>
		/// True if this just be build over the top of water
		/// </summary>
		public bool ShouldBuildBlocksOnWaterLine
		{
			get
			{
				// With this false there is no water line block, so WaterLineBlockKey returns -1,
				// the same value as an unresolved key.
				return false;
			}
		}

		/// <summary>
		/// If ShouldBuildBlocksOnWaterLine is true, this is the key of the block to build with
		/// </summary>
		public int WaterLineBlockKey
		{
			get
			{
				return -1;
			}
		}

		/// <summary>
		/// Controls how surfaces are detailed
		/// </summary>
		private PerlinNoiseFBM TextureDistributionFBM
		{
			get
			{
				return _textureDistributionFBM;
			}

			set
			{
				_textureDistributionFBM = value;
			}
		}

		/// <summary>
		/// Controls the weather patterns for this biome @see WeatherStateDescriptor
		/// </summary>
		public List<WeatherStateDescriptor> WeatherPatterns
		{
			get
			{
				return _weatherPatterns;
			}

			set
			{
				_weatherPatterns = value;
			}
		}
		#endregion

		#region Public Methods 
		/// <summary>
		/// Init call occurs once at start
		/// </summary>
		public void Init()
		{
			// The noise object must be created and initialised before use. GetBlockKeys must also
			// run here, before any GetBlockKey call, or every band returns -1.
			TextureDistributionFBM = new PerlinNoiseFBM();
			TextureDistributionFBM.Init();

			GetBlockKeys();
		}

		/// <summary>
		/// Main method that prepares a chunk to be built via adjusting and manipulating height maps etc
		/// </summary>
		/// <param name="map">2d float array that represents the block positioning map from the function GetBlockYPos this is the actual map used to position blocks on the Y Axis result from this method finishes</param>
		/// <param name="width">The width of the map</param>
		/// <param name="height">The height of the map</param>
		/// <param name="chunkX">The current chunk x pos</param>
		/// <param name="chunkZ">The current chunk z pos</param>
		public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
		{
			// Generate a perlin noise map represents all terrain on this chunk, the result is passed back via the map object which is then used to define block positions on the y axis etc	
			WorldController.Current.PerlinNoiseTerrain.Generate(map, width, height, chunkX, chunkZ, 8, 1.05f, 1.5f);
		}

        /// <summary>
        /// Gets the block key from a terrain x,y,z position using the chunk x,z pos as an offset.
        /// </summary>
        public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
        {
            // One draw serves every band below, so the thresholds are cumulative. For example, in
            // the +5 to +6 band a draw of 300 or less gives Lava3, 301 to 450 gives Lava5, and
            // anything above 450 gives Lava4.
            int rand = WorldController.RandomNext(1000);

            // This test must stay ahead of the +4 band. That band would otherwise also catch water
            // level + 1 and give it Lava3 or Lava5 at random.
            if (y == WorldController.Current.WaterLevelYPos + 1)
            {
                return Lava1;
            }
            else if (y <= WorldController.Current.WaterLevelYPos)
            {
                // At or below the water level the key is always Lava2, whatever the draw.
                return Lava2;
            }
            else if (y <= WorldController.Current.WaterLevelYPos + 4)
            {
                if (rand <= 300)
                {
                    return Lava3;
                }

                return Lava5;
            }
            else if (y <= WorldController.Current.WaterLevelYPos + 6)
            {
                if (rand <= 300)
                {
                    return Lava3;
                }
                else if (rand <= 450)
                {
                    return Lava5;
                }

                return Lava4;
            }
            else if (y <= WorldController.Current.WaterLevelYPos + WorldController.RandomNext(19, 22))
            {
                // This band's upper edge is drawn afresh on each call, 19 to 22 above the water
                // level, so the change to the next band is ragged rather than flat. The next
                // band's edge is only drawn when this test fails.
                if (rand <= 300)
                {
                    return Lava4;
                }

                return Lava6;
            }
            else if (y <= WorldController.Current.WaterLevelYPos + WorldController.RandomNext(34, 38))
            {
                if (rand <= 300)
                {
                    return Lava6;
                }

                return Lava7;
            }

            // Anything above the last band is always Lava7.
            return Lava7;
        }

        /// <summary>
        /// Gets the terrain type at a specific x,y,z position within the world.
        /// </summary>
        public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItemTypes type)
        {
			// The draw bands are cumulative: under 50 gives Tree5, under 100 Tree6, under 150 a
			// small boulder, under 180 a medium one, and under 220 a large one. A draw of 220 or
			// more places nothing.
			int rand = WorldController.RandomNext(1000);

			// The cut-off offset is redrawn from RandomNext(-3, 7) on every call, so the lowest
			// items scatter unevenly around the water level.
			if (y > WorldController.Current.WaterLevelYPos + WorldController.RandomNext(-3, 7))
            {					
				// Trees need y above water + 1. A lower spot that draws under 100 falls through to
				// a small boulder instead; for example, a draw of 40 at water + 1 gives
				// BoulderLavaSmall1.
				if (rand < 50 && y > WorldController.Current.WaterLevelYPos + 1)
                {
					type = TerrainItemTypes.Tree5;
                }
				else if (rand < 100 && y > WorldController.Current.WaterLevelYPos + 1)
				{
					type = TerrainItemTypes.Tree6;
				}
				else if (rand < 150)
				{
					type = TerrainItemTypes.BoulderLavaSmall1;
                }
				else if (rand < 180)
				{
					type = TerrainItemTypes.BoulderLavaMedium1;
                }
				else if (rand < 220 && y <= WorldController.Current.WaterLevelYPos + 2)
				{
					type = TerrainItemTypes.BoulderLavaLarge1;
                }
				else
				{
					// On false, type is left as the caller passed it.
					return false;
				}

				return true;
			}
			
			return false;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Get and cache the keys for blocks used on this biome
		/// </summary>
		private void GetBlockKeys()
		{
			// A missing name only logs an error. The field keeps -1 and generation carries on.
			Lava1 = BlockPackController.Current.GetBlockKeyByName("Lava 1");
			if (Lava1 == -1)
			{
				Debug.LogError("Failed to find block 'Lava 1'");
			}

			Lava2 = BlockPackController.Current.GetBlockKeyByName("Lava 2");
			if (Lava2 == -1)
			{
				Debug.LogError("Failed to find block 'Lava 2'");
			}

			Lava3 = BlockPackController.Current.GetBlockKeyByName("Lava 3");
			if (Lava3 == -1)
			{
				Debug.LogError("Failed to find block 'Lava 3'");
			}

			Lava4 = BlockPackController.Current.GetBlockKeyByName("Lava 4");
			if (Lava4 == -1)
			{
				Debug.LogError("Failed to find block 'Lava 4'");
			}

            Lava5 = BlockPackController.Current.GetBlockKeyByName("Lava 5");
			if (Lava5 == -1)
			{
				Debug.LogError("Failed to find block 'Lava 5'");
			}

			Lava6 = BlockPackController.Current.GetBlockKeyByName("Lava 6");
			if (Lava6 == -1)
			{
				Debug.LogError("Failed to find block 'Lava 6'");
			}

			Lava7 = BlockPackController.Current.GetBlockKeyByName("Lava 7");
			if (Lava7 == -1)
			{
				Debug.LogError("Failed to find block 'Lava 7'");
			}
		}

        #endregion
    }
}
