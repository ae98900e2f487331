/*
 * Defines the desert biome. Heights come from the world's shared biome noise, and blocks are
 * chosen in layers by height against the water level. A separate per-instance noise field picks
 * the surface sand variant in patches. Init creates that noise and resolves the five sand keys, so
 * it must run before GetBlockKey. Terrain items are cacti and sparse grass above water and grass
 * below it, and the weather is weighted 0.95 toward sun.
 */
using JalleNor.PixCraft.World.Generation;

namespace JalleNor.PixCraft.World.Biomes.Implementations
{
	public class BiomeDesert : IBiome
	{
		private PerlinNoiseFBM _grassDistributionFBM;

		private System.Collections.Generic.List<JalleNor.PixCraft.World.Weather.WeatherStateDescriptor> _weatherPatterns;

		/// <summary>
		/// Sand block keys. Each stays -1 until Init runs, or if the pack lacks that name, and is
		/// then returned unchanged.
		/// </summary>
		private int Sand1;

		private int Sand2;

		private int Sand3;

		private int Sand4;

		private int Sand5;

		public JalleNor.PixCraft.World.Biomes.BiomeTypes Type
		{
			get
			{
				return JalleNor.PixCraft.World.Biomes.BiomeTypes.Desert;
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

		public BiomeDesert()
		{
			this._weatherPatterns = new System.Collections.Generic.List<JalleNor.PixCraft.World.Weather.WeatherStateDescriptor>();
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Raining, 0, 12, 0.05f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Sunny, 0, 12, 0.95f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Raining, 12, 0, 0.05f));
			this._weatherPatterns.Add(new JalleNor.PixCraft.World.Weather.WeatherStateDescriptor(JalleNor.PixCraft.World.Weather.WeatherStates.Sunny, 12, 0, 0.95f));
			this.Sand1 = -1;
			this.Sand2 = -1;
			this.Sand3 = -1;
			this.Sand4 = -1;
			this.Sand5 = -1;
		}

		public void Init()
		{
			this.GrassDistributionFBM = new PerlinNoiseFBM();
			this.GrassDistributionFBM.Init();
			this.GetBlockKeys();
		}

		public void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ)
		{
			// Uses the shared PerlinNoiseBiome with this biome's own parameters (8, 0.65, 1.75),
			// whereas the Forest samples PerlinNoiseTerrain.
			JalleNor.PixCraft.World.WorldController.Current.PerlinNoiseBiome.Generate(map, width, height, chunkX, chunkZ, 8, 0.65f, 1.75f);
		}

		/// <summary>
		/// Both water checks return Sand 5, so every block at or below one above the water level is
		/// Sand 5. Buried blocks above that pick Sand 1 when RandomNext(10) is below 3, otherwise
		/// Sand 2.
		/// </summary>
		public int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ)
		{
			if (y == JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos + 1)
			{
				return this.Sand5;
			}
			if (y <= JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos)
			{
				return this.Sand5;
			}
			if (y < surfaceYPos)
			{
				return JalleNor.PixCraft.World.WorldController.RandomNext(10) < 3 ? this.Sand1 : this.Sand2;
			}
			float[][] map = new float[1][];
			map[0] = new float[1];
			// Samples at world block coordinates (chunkX * ChunkSizeX + x) so that patches
			// continue across chunk borders. Example: 0.1 is not below -0.3 but is below 0.5, so
			// it gives Sand 3; 0.5 or more gives Sand 4.
			this.GrassDistributionFBM.Generate(map, 1, 1, chunkX * JalleNor.PixCraft.World.Chunk.ChunkSizeX + x, chunkZ * JalleNor.PixCraft.World.Chunk.ChunkSizeZ + z, 16, 0.55f, 2.2f);
			float value = map[0][0];
			if (value < -0.3f)
			{
				return this.Sand1;
			}
			if (value < 0.5f)
			{
				return this.Sand3;
			}
			return this.Sand4;
		}

		public bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes type)
		{
			// One RandomNext(3000) draw is checked against cumulative bounds, so order matters. Up
			// to 1 gives Cactus1, 2 gives Cactus2, up to 30 Cactus3, up to 100 Grass6, and
			// anything higher places nothing.
			int rand = JalleNor.PixCraft.World.WorldController.RandomNext(3000);
			if (y > JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos)
			{
				if (rand <= 1)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Cactus1;
					return true;
				}
				if (rand <= 2)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Cactus2;
					return true;
				}
				if (rand <= 30)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Cactus3;
					return true;
				}
				if (rand <= 100)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass6;
					return true;
				}
			}
			else
			{
				// Reached only at or below the water level, where draws up to 200 place Grass6.
				if (y <= JalleNor.PixCraft.World.WorldController.Current.WaterLevelYPos && rand <= 200)
				{
					type = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes.Grass6;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A failed lookup logs an error and leaves the key at -1, which GetBlockKey then returns.
		/// </summary>
		private void GetBlockKeys()
		{
			this.Sand1 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Sand 1");
			if (this.Sand1 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Sand 1'");
			}
			this.Sand2 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Sand 2");
			if (this.Sand2 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Sand 2'");
			}
			this.Sand3 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Sand 3");
			if (this.Sand3 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Sand 3'");
			}
			this.Sand4 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Sand 4");
			if (this.Sand4 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Sand 4'");
			}
			this.Sand5 = JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Sand 5");
			if (this.Sand5 == -1)
			{
				UnityEngine.Debug.LogError("Failed to find block 'Sand 5'");
			}
		}
	}
}
