/*
 * Defines the forest biome. Heights come from the world's PerlinNoiseTerrain, and blocks are
 * chosen by height bands around the water level from one random draw per call. Trees and
 * undergrowth grow above water and grass items below it. Init creates the texture noise and
 * resolves the eight block keys, so it must run before GetBlockKey. Weather entries weight rain
 * 0.7 against sun 0.3.
 */
using JalleNor.PixCraft.World.Generation;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
	public class BiomeForest : IBiome
	{
		private PerlinNoiseFBM _textureDistributionFBM;

		private System.Collections.Generic.List<JalleNor.PixCraft.World.Weather.WeatherStateDescriptor> _weatherPatterns;

		/// <summary>
		/// Block keys resolved by name in GetBlockKeys. Each is -1 until Init runs, or when the
		/// name is missing from the pack.
		/// </summary>
		private int Grass11;

		private int Grass13;

		private int Grass4;

		private int Grass7;

		private int Sand1;

		private int Grass14;

		private int Grass15;

		private int Grass12;

		public JalleNor.PixCraft.World.Biomes.BiomeTypes Type
		{
			get
			{
				return JalleNor.PixCraft.World.Biomes.BiomeTypes.Forest;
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

		private PerlinNoiseFBM TextureDistributionFBM
		{
			get
			{
				return this._textureDistributionFBM;
			}
			set
			{
				this._textureDistributionFBM = value;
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

		public BiomeForest()
		{
			this._weatherPatterns = new System.Collections.Generic.List<JalleNor.PixCraft.World.Weather.WeatherStateDescriptor>();
			// In each of the (0, 12) and (12, 0) pairs, the rain and sun weights sum to 1.
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Raining, 0, 12, 0.7f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Sunny, 0, 12, 0.3f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Raining, 12, 0, 0.7f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Sunny, 12, 0, 0.3f));
			this.Grass11 = -1;
			this.Grass13 = -1;
			this.Grass4 = -1;
			this.Grass7 = -1;
			this.Sand1 = -1;
			this.Grass14 = -1;
			this.Grass15 = -1;
			this.Grass12 = -1;
		}

		public void Init()
		{
			this.TextureDistributionFBM = new PerlinNoiseFBM();
			this.TextureDistributionFBM.Init();
			this.GetBlockKeys();
		}

		public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
		{
			JalleNor.PixCraft.World.WorldController.Current.PerlinNoiseTerrain.Generate(map, width, height, chunkX, chunkZ, 16, 0.25f, 2.2f);
		}

		public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
		{
			// Drawn once and reused by every branch below, so the buried and surface choices share
			// one value.
			int rand = JalleNor.PixCraft.World.WorldController.RandomNext(1500);
			// Checked before the surface test, so the row just above the water is Grass 7 even
			// when buried. Everything at or below the water is Sand 1.
			if (y == JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos + 1)
			{
				return this.Grass7;
			}
			if (y <= JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos)
			{
				return this.Sand1;
			}
			if (y < surfaceYPos)
			{
				// Buried blocks: draws under 300 give Grass 14, the rest Grass 15.
				return ((rand < 300) ? this.Grass14 : this.Grass15);
			}
			// Surface within 6 blocks above water: draws up to 300 give Grass 11, otherwise Grass
			// 13.
			if (y <= JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos + 6)
			{
				if (rand <= 300)
				{
					return this.Grass11;
				}
				return this.Grass13;
			}
			else
			{
				// The upper cutoff is redrawn per block from RandomNext(40, 42), so the line where
				// Grass 12 begins is ragged. Example with water level 20: a surface block at y 27
				// is past the +6 band and below a cutoff near 60, so a draw of 500 gives Grass 13.
				if (y <= JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos + JalleNor.PixCraft.World.WorldController.RandomNext(40, 42))
				{
					if (rand <= 100)
					{
						return this.Grass11;
					}
					if (rand <= 800)
					{
						return this.Grass13;
					}
					return this.Grass4;
				}
				return this.Grass12;
			}
		}

		public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes type)
		{
			// Cumulative bounds on one RandomNext(1000) draw: up to 20 Tree7, 30 Tree2, 40 Tree8,
			// 50 Tree1, and up to 300 an undergrowth item. Higher draws place nothing.
			int rand = JalleNor.PixCraft.World.WorldController.RandomNext(1000);
			if (y > JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos)
			{
				if (rand <= 20)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Tree7;
					return true;
				}
				if (rand <= 30)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Tree2;
					return true;
				}
				if (rand <= 40)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Tree8;
					return true;
				}
				if (rand <= 50)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Tree1;
					return true;
				}
				if (rand <= 300)
				{
					// Second draw on RandomNext(200): up to 10 Bush1, 20 Bush2, 30 Bush4, 60
					// Grass2, 90 Grass3, 120 Grass5, and the rest Fern1.
					int rand2 = JalleNor.PixCraft.World.WorldController.RandomNext(200);
					type = ((rand2 <= 10) ? JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Bush1 : ((rand2 <= 20) ? JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Bush2 : ((rand2 <= 30) ? JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Bush4 : ((rand2 <= 60) ? JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass2 : ((rand2 <= 90) ? JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass3 : ((rand2 <= 120) ? JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass5 : JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Fern1))))));
					return true;
				}
			}
			else
			{
				// At or below water, draws up to 200 give Grass1 when a second draw is 5 or less,
				// otherwise Grass4.
				if (y <= JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos && rand <= 200)
				{
					int rand2 = JalleNor.PixCraft.World.WorldController.RandomNext(10);
					type = ((rand2 <= 5) ? JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass1 : JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass4);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Each failed lookup logs an error and keeps -1. Lookup order does not matter, since each
		/// key is resolved on its own.
		/// </summary>
		private void GetBlockKeys()
		{
			this.Grass11 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Grass 11");
			if (this.Grass11 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Grass 11'");
			}
			this.Grass4 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Grass 4");
			if (this.Grass4 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Grass 4'");
			}
			this.Grass13 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Grass 13");
			if (this.Grass13 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Grass 13'");
			}
			this.Grass7 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Grass 7");
			if (this.Grass7 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Grass 7'");
			}
			this.Grass14 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Grass 14");
			if (this.Grass14 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Grass 14'");
			}
			this.Grass15 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Grass 15");
			if (this.Grass15 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Grass 15'");
			}
			this.Sand1 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Sand 1");
			if (this.Sand1 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Sand 1'");
			}
			this.Grass12 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Grass 12");
			if (this.Grass12 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Grass 12'");
			}
		}
	}
}
