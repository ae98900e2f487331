/*
 * Defines the deep ocean biome: a near-flat heightmap close to -1, Sand 1 for every block, grass
 * items on low random draws, and weather weighted 0.9 rain to 0.1 sun. Init must run before
 * GetBlockKey, since Sand1 stays -1 until the block pack lookup.
 */
using JalleNor.PixCraft.World.Generation;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
	public class BiomeDeepOcean : IBiome
	{
		private PerlinNoiseFBM _grassDistributionFBM;

		private System.Collections.Generic.List<JalleNor.PixCraft.World.Weather.WeatherStateDescriptor> _weatherPatterns;

		/// <summary>
		/// Block key from the block pack. It is -1 until Init runs, or if the pack has no 'Sand 1'.
		/// </summary>
		private int Sand1;

		public JalleNor.PixCraft.World.Biomes.BiomeTypes Type
		{
			get
			{
				return JalleNor.PixCraft.World.Biomes.BiomeTypes.DeepOcean;
			}
		}

		public string WaterMeshObjectPoolName
		{
			get
			{
				return "chunkdeepwater";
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

		private PerlinNoiseFBM GrassDistributionFBM
		{
			get
			{
				return this._grassDistributionFBM;
			}
			set
			{
				this._grassDistributionFBM = value;
			}
		}

		public System.Collections.Generic.List<JalleNor.PixCraft.World.Weather.WeatherStateDescriptor> WeatherPatterns
		{
			get
			{
				return this._weatherPatterns;
			}
			set
			{
				this._weatherPatterns = value;
			}
		}

		public BiomeDeepOcean()
		{
			this._weatherPatterns = new System.Collections.Generic.List<JalleNor.PixCraft.World.Weather.WeatherStateDescriptor>();
			// Two rain and sun pairs, one for the (0, 12) arguments and one for (12, 0). In each
			// pair the rain and sun weights sum to 1.
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Raining, 0, 12, 0.9f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Sunny, 0, 12, 0.1f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Raining, 12, 0, 0.9f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Sunny, 12, 0, 0.1f));
			this.Sand1 = -1;
		}

		public void Init()
		{
			this.GrassDistributionFBM = new PerlinNoiseFBM();
			this.GrassDistributionFBM.Init();
			this.GetBlockKeys();
		}

		public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
		{
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					// Each cell gets -1 + 1/yOffset, a small jitter just above -1: yOffset 90
					// gives about -0.9889, and 100 gives -0.99.
					int yOffset = JalleNor.PixCraft.World.WorldController.RandomNext(90, 100);
					map[i][j] = -1f + 1f / yOffset;
				}
			}
		}

		/// <summary>
		/// Ignores position: every block, surface or buried, is Sand 1.
		/// </summary>
		public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
		{
			return this.Sand1;
		}

		public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes type)
		{
			// Draws up to 200 place grass at any depth. A second draw of 5 or less picks Grass1,
			// otherwise Grass4.
			int rand = JalleNor.PixCraft.World.WorldController.RandomNext(1000);
			if (rand <= 200)
			{
				int rand2 = JalleNor.PixCraft.World.WorldController.RandomNext(10);
				type = ((rand2 <= 5) ? JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass1 : JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass4);
				return true;
			}
			return false;
		}

		private void GetBlockKeys()
		{
			this.Sand1 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Sand 1");
			if (this.Sand1 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Sand 1'");
			}
		}
	}
}
