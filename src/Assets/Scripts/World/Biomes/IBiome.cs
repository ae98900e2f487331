/*
 * Contract each biome meets for world generation: filling a chunk's float map, picking a block key
 * per position and deciding terrain items, plus its water and weather settings.
 */
using System.Collections.Generic;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.Weather;
namespace JalleNor.PixCraft.World.Biomes
{
    /// <summary>
    /// Biome interface
    /// </summary>
    public interface IBiome
    {
        BiomeTypes Type { get; }
        string WaterMeshObjectPoolName { get; }
        bool ShouldBuildBlocksOnWaterLine { get; }
        int WaterLineBlockKey { get; }
        List<WeatherStateDescriptor> WeatherPatterns { get; }

        void Init();
        void GenerateMap(float[][] map, int width, int height, int chunkX, int chunkZ);
        int GetBlockKey(int x, int y, int z, int surfaceYPos, int chunkX, int chunkZ);
        /// <summary>
        /// The spawned item comes back through the ref argument, so the caller supplies that
        /// variable.
        /// </summary>
        bool GetTerrainType(int x, int y, int z, int chunkX, int chunkZ, ref TerrainItemTypes type); /// This returns true if a terrain type spawned there
    }
}
