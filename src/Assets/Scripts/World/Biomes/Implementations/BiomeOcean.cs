/*
 * Defines an ocean biome with a nearly flat floor. GenerateMap writes small random values near
 * -0.89 into every cell, and every block is Sand1. GetTerrainType scatters rare trees and plants
 * above the water and grass at or below it. Init must run before GetBlockKey, since Sand1 stays -1
 * until it is resolved by name.
 */
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.Generation;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
	public class BiomeOcean : IBiome
	{
		#region Fields

		#region Simple blocks
		private int Sand1 = -1;
		#endregion

		private PerlinNoiseFBM _grassDistributionFBM = null;
		List<WeatherStateDescriptor> _weatherPatterns = null;

		#endregion

		#region Public properties

		public BiomeTypes Type
		{
			get
			{
				return BiomeTypes.Ocean;
			}
		}

		public string WaterMeshObjectPoolName
		{
			get
			{
				return "chunkwater";
			}
		}

		/// <summary>
		/// No water-line blocks are built here, which is why WaterLineBlockKey returns -1.
		/// </summary>
		public bool ShouldBuildBlocksOnWaterLine
		{
			get
			{
				return false;
			}
		}

		public int WaterLineBlockKey
		{
			get
			{
				return -1;
			}
		}

		#endregion

		#region Private properties

		private PerlinNoiseFBM GrassDistributionFBM
		{
			get
			{
				return _grassDistributionFBM;
			}
			set
			{
				_grassDistributionFBM = value;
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

		public BiomeOcean()
		{
			// Same pairing as other biomes: entries sharing two range values have weights summing
			// to 1.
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
			GrassDistributionFBM = new PerlinNoiseFBM();
			GrassDistributionFBM.Init();

			GetBlockKeys();
		}

		public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
		{
			for (int x = 0; x < width; x++)
			{
				for (int z = 0; z < height; z++)
				{
					// Chunk coordinates are ignored and each cell gets its own roll; yOffset 90
					// gives -0.9 + 0.0111 = -0.8889 and 100 gives -0.89, so the whole map stays in
					// that narrow band.
					int yOffset = WorldController.RandomNext(90, 100);

					map[x][z] = -0.9f + (1.0f / yOffset);
				}
			}
		}

		public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
		{
			// Every position gets the same block, whatever its height.
			return Sand1;
		}
		
		public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItemTypes type)
		{
			int rand = WorldController.RandomNext(1000); 

			// Above water, rolls up to 2 give a tree, and rolls up to 30 trigger a second roll
			// that picks one of six grass or bush types in steps of 10 (above 50 gives Bush4);
			// other rolls place nothing.
			if (y > WorldController.Current.WaterLevelYPos)
			{
				if (rand <= 1)
				{
					type = TerrainItemTypes.Tree2;
					return true;
				}
				else if (rand <= 2)
				{
					type = TerrainItemTypes.Tree1;
					return true;
				}
				else if (rand <= 30)
				{
					int rand2 = WorldController.RandomNext(60);
					type = (rand2 <= 10 ? TerrainItemTypes.Grass2 :
							rand2 <= 20 ? TerrainItemTypes.Grass3 :
							rand2 <= 30 ? TerrainItemTypes.Grass5 :
							rand2 <= 40 ? TerrainItemTypes.Bush1 :
							rand2 <= 50 ? TerrainItemTypes.Bush2 :
							TerrainItemTypes.Bush4);

					return true;
				}
			}
			else if (y <= WorldController.Current.WaterLevelYPos)
			{
				// At or below water, rolls up to 200 place Grass1 when a second roll is at most 5,
				// otherwise Grass4.
				if (rand <= 200)
				{
					int rand2 = WorldController.RandomNext(10);
					type = (rand2 <= 5 ? TerrainItemTypes.Grass1 : TerrainItemTypes.Grass4);

					return true;
				}
			}

			return false;
		}

		private void GetBlockKeys()
		{
			// A missing block is logged and Sand1 keeps -1, which GetBlockKey then returns for
			// every position.
			Sand1 = BlockPackController.Current.GetBlockKeyByName("Sand 1");
			if (Sand1 == -1)
			{
				Debug.LogError("Failed to find block 'Sand 1'");
			}
		}

		#endregion
	}
}
