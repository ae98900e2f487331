/*
 * Defines a snowy highland biome for chunk generation. Init must run first: it builds a noise
 * helper and resolves block keys by name. After that, GenerateMap fills a chunk's height map
 * through the world's shared terrain noise, and GetBlockKey picks a block from the height relative
 * to WorldController.Current.WaterLevelYPos. GetTerrainType then decides whether an item is placed
 * at a position. Both pickers draw fresh random rolls on every call, so results vary per block and
 * the band edges are ragged.
 */
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.Generation;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
	public class BiomeMountainousSnowField : IBiome
	{
		#region Fields

		#region Simple blocks
		/// <summary>
		/// Block keys stay -1 until GetBlockKeys runs, and a name that is not found also leaves -1
		/// here.
		/// </summary>
		private int Snow1 = -1;
		private int Snow6 = -1;
		private int Snow5 = -1;
		private int Snow4 = -1;
		private int Snow7 = -1;
		private int Rock6 = -1;
		#endregion

		private PerlinNoiseFBM _textureDistributionFBM = null;
		private List<WeatherStateDescriptor> _weatherPatterns = null;

		#endregion

		#region Public properties

		public BiomeTypes Type
		{
			get
			{
				return BiomeTypes.MountainousSnowField;
			}
		}

		public string WaterMeshObjectPoolName
		{
			get
			{
				return "chunkwater";
			}
		}

		public bool ShouldBuildBlocksOnWaterLine
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns Snow4, so the value is -1 until Init has been called.
		/// </summary>
		public int WaterLineBlockKey
		{
			get
			{
				return Snow4;
			}
		}

		#endregion

		#region Private properties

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

		#region Ctor

		public BiomeMountainousSnowField()
		{
			// Entries come in pairs that share the same two range values, and each pair's weights
			// sum to 1 (0.7 + 0.3, then 0.5 + 0.5).
			this.WeatherPatterns = new List<WeatherStateDescriptor>()
			{
				new WeatherStateDescriptor(WeatherStates.Raining, 0, 12, 0.7f),
				new WeatherStateDescriptor(WeatherStates.Sunny, 0, 12, 0.3f),
				new WeatherStateDescriptor(WeatherStates.Raining, 12, 0, 0.5f),
				new WeatherStateDescriptor(WeatherStates.Sunny, 12, 0, 0.5f),
			};
		}

		#endregion

		#region Methods

		public void Init()
		{
			TextureDistributionFBM = new PerlinNoiseFBM();
			TextureDistributionFBM.Init();

			GetBlockKeys();
		}

		/// <summary>
		/// Fills map in place through the shared terrain generator, passing the chunk coordinates
		/// on; this biome differs only in the three trailing constants.
		/// </summary>
		public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
		{
			#region Generate distribution map

			WorldController.Current.PerlinNoiseTerrain.Generate(map, width, height, chunkX, chunkZ, 8, 1.05f, 1.5f);

			#endregion
		}

		public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
		{
			// One roll is reused by every band below, so each band's thresholds split the same
			// value; in the water+6 band a roll of 300 gives Snow6, 400 gives Snow1 and 600 gives
			// Snow7.
			int rand = WorldController.RandomNext(1000);

			// Checked before the water+4 band so the layer just above the water is always Snow5
			// rather than a random mix.
			if (y == (WorldController.Current.WaterLevelYPos + 1))
			{
				return Snow5;
			}

			if (y <= WorldController.Current.WaterLevelYPos)
			{
				return Snow4;
			}

			if (y <= (WorldController.Current.WaterLevelYPos + 4))
			{
				if (rand <= 300)
				{
					return Snow6;
				}

				return Snow1;
			}

			if (y <= (WorldController.Current.WaterLevelYPos + 6))
			{
				if (rand <= 300)
				{
					return Snow6;
				}
				else if (rand <= 450)
				{
					return Snow1;
				}

				return Snow7;
			}

			// The bound is re-rolled on each call, so this Snow7 layer ends somewhere near
			// water+19 to water+22; with water at 10, y 30 is Snow7 only when the roll reaches 20.
			if (y <= (WorldController.Current.WaterLevelYPos + WorldController.RandomNext(19, 22)))
			{
				return Snow7;
			}

			if (y <= (WorldController.Current.WaterLevelYPos + WorldController.RandomNext(34, 38)))
			{
				if (rand <= 300)
				{
					return Rock6;
				}

				return Snow7;
			}

			return Snow1;
		}

		public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItemTypes type)
		{
			int rand = WorldController.RandomNext(1000);

			// The threshold is re-rolled per call, so positions a few blocks above water only
			// sometimes qualify; when nothing is chosen, type is left unchanged and false is
			// returned.
			if (y > (WorldController.Current.WaterLevelYPos + WorldController.RandomNext(1, 7)))
			{
				// Cumulative thresholds: below 50 gives Tree3, 50-99 Tree4, 100-149 Bush1Snow,
				// 150-179 Bush2Snow and 180-219 Bush3Snow; higher rolls place nothing.
				if (rand < 50)
				{
					type = TerrainItemTypes.Tree3;
				}
				else if (rand < 100)
				{
					type = TerrainItemTypes.Tree4;
				}
				else if (rand < 150)
				{
					type = TerrainItemTypes.Bush1Snow;
				}
				else if (rand < 180)
				{
					type = TerrainItemTypes.Bush2Snow;
				}
				else if (rand < 220)
				{
					type = TerrainItemTypes.Bush3Snow;
				}
				else
				{
					return false;
				}

				return true;
			}

			return false;
		}

		private void GetBlockKeys()
		{
			// A failed lookup is logged and the field keeps -1, but the remaining lookups still
			// run.
			Snow1 = BlockPackController.Current.GetBlockKeyByName("Snow 1");
			if (Snow1 == -1)
			{
				Debug.LogError("Failed to find block 'Snow 1'");
			}

			Snow4 = BlockPackController.Current.GetBlockKeyByName("Snow 4");
			if (Snow4 == -1)
			{
				Debug.LogError("Failed to find block 'Snow 4'");
			}

			Snow5 = BlockPackController.Current.GetBlockKeyByName("Snow 5");
			if (Snow5 == -1)
			{
				Debug.LogError("Failed to find block 'Snow 5'");
			}

			Snow6 = BlockPackController.Current.GetBlockKeyByName("Snow 6");
			if (Snow6 == -1)
			{
				Debug.LogError("Failed to find block 'Snow 6'");
			}

			Snow7 = BlockPackController.Current.GetBlockKeyByName("Snow 7");
			if (Snow7 == -1)
			{
				Debug.LogError("Failed to find block 'Snow 7'");
			}

			Rock6 = BlockPackController.Current.GetBlockKeyByName("Rock 6");
			if (Rock6 == -1)
			{
				Debug.LogError("Failed to find block 'Rock 6'");
			}
		}

		#endregion
	}
}
