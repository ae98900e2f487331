/*
 * Defines a swamp biome whose height map comes from the shared biome noise rather than the terrain
 * noise. Init builds a private FBM noise and resolves four grass block keys, and both must exist
 * before GetBlockKey runs. GetBlockKey uses Grass16 near the water and random grass below the
 * surface. For the surface block it samples the private noise at the block's world position.
 * GetTerrainType places trees and Grass7, starting from five blocks below water.
 */
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.World.Generation;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
	public class BiomeSwamp : IBiome
	{
		#region Fields

		#region Simple blocks
		/// <summary>
		/// Keys stay -1 until GetBlockKeys runs, and a missing name also leaves -1.
		/// </summary>
		private int Grass17 = -1;
		private int Grass18 = -1;
		private int Grass19 = -1;
		private int Grass16 = -1;
		#endregion

		private PerlinNoiseFBM _grassDistributionFBM = null;
		private List<WeatherStateDescriptor> _weatherPatterns = null;
		#endregion

		#region Public properties

		public BiomeTypes Type
		{
			get
			{
				return BiomeTypes.Swamp;
			}
		}

		public string WaterMeshObjectPoolName
		{
			get
			{
				// Uses its own pool name, unlike the "chunkwater" used by the other biomes shown.
				return "chunkswamp";
			}
		}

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

		public BiomeSwamp()
		{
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
			// Calls PerlinNoiseBiome, not the PerlinNoiseTerrain generator used by the snow
			// biomes.
			WorldController.Current.PerlinNoiseBiome.Generate(map, width, height, chunkX, chunkZ, 16, 0.15f, 3.2f);
		}

		public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
		{
			// Anything up to one block above water is Grass16, whatever the surface height.
			if (y <= (WorldController.Current.WaterLevelYPos + 1))
			{
				return Grass16;
			}
			else if (y < surfaceYPos)
			{
				// Below the surface no noise is sampled: a roll under 3 of RandomNext(10) gives
				// Grass17, otherwise Grass19.
				return (WorldController.RandomNext(10) < 3 ? Grass17 : Grass19);
			}

			#region Generate distribution map

			// A 1 by 1 map is allocated on each call so the FBM can be sampled at a single point.
			// The point is given in world coordinates (chunk index times chunk size plus local
			// offset), so a column gets the same sample position whichever chunk asks.
			// GrassDistributionFBM is null before Init.
			float[][] map = new float[1][];

			map[0] = new float[1] { 0.0f };

			GrassDistributionFBM.Generate(map, 1, 1, (chunkX * Chunk.ChunkSizeX) + x, (chunkZ * Chunk.ChunkSizeZ) + z, 16, 0.55f, 2.2f);

			#endregion

			float value = map[0][0];

			// Below -0.3 gives Grass17, -0.3 up to 0.5 gives Grass19, and 0.5 or more gives
			// Grass18; for example, a sample of 0.2 gives Grass19.
			if (value < -0.3f)
			{
				return Grass17;
			}
			else if (value < 0.5f)
			{
				return Grass19;
			}
			else
			{
				return Grass18;
			}
		}

		public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItemTypes type)
		{
			int rand = WorldController.RandomNext(1000);

			// Items may appear from five blocks below water upward. Rolls up to 12 pick one of
			// four trees in steps of 3, rolls up to 60 give Grass7, and anything else returns
			// false with type unchanged.
			if (y > (WorldController.Current.WaterLevelYPos - 5))
			{
				if (rand <= 3)
				{
					type = TerrainItemTypes.Tree9;
					return true;
				}
				else if (rand <= 6)
				{
					type = TerrainItemTypes.Tree10;
					return true;
				}
				else if (rand <= 9)
				{
					type = TerrainItemTypes.Tree11;
					return true;
				}
				else if (rand <= 12)
				{
					type = TerrainItemTypes.Tree12;
					return true;
				}
				else if (rand <= 60)
				{
					type = TerrainItemTypes.Grass7;
					return true;
				}
			}

			return false;
		}

		private void GetBlockKeys()
		{
			// A failed lookup is logged but the rest still run, so the field keeps -1.
			Grass16 = BlockPackController.Current.GetBlockKeyByName("Grass 16");
			if (Grass16 == -1)
			{
				Debug.LogError("Failed to find block 'Grass 16'");
			}

			Grass17 = BlockPackController.Current.GetBlockKeyByName("Grass 17");
			if (Grass17 == -1)
			{
				Debug.LogError("Failed to find block 'Grass 17'");
			}

			Grass18 = BlockPackController.Current.GetBlockKeyByName("Grass 18");
			if (Grass18 == -1)
			{
				Debug.LogError("Failed to find block 'Grass 18'");
			}

			Grass19 = BlockPackController.Current.GetBlockKeyByName("Grass 19");
			if (Grass19 == -1)
			{
				Debug.LogError("Failed to find block 'Grass 19'");
			}
		}

		#endregion
	}
}
