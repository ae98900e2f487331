using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.TypesOfBlocks;
using JalleNor.PixCraft.World.Villages;
using JalleNor.PixCraft.World.Weather;
using PixCraft.Host;
using UnityEngine;
using Xunit;

namespace PixCraft.Tests
{
    /// <summary>Issue 7: generation and environment jobs, in worlds started through the host.</summary>
    public class Issue7Tests
    {
        /// <summary>A new world with a given seed (and biome distribution file), loaded; game hours pass in the given seconds.</summary>
        private static Play World(string name, int seed, BiomeTypes? only = null, int secondsInHour = 60)
        {
            var play = new Play(name);
            NewWorldManager.SetupNewWorld(name);
            File.WriteAllBytes(Path.Combine(NewWorldManager.WorldDataPath, "pixcraft.set"), BitConverter.GetBytes(seed));
            if (only != null) BiomesController.SaveBiomeDetails(new Dictionary<BiomeTypes, int> { [only.Value] = 100 });
            play.Run("world " + name);
            GameTimeController.Current.SecondsInGameHour = secondsInHour;
            return play.Run("wait");
        }

        private static IEnumerable<Chunk> Chunks => WorldController.Current.Chunks.Values.Where(c => c != null && c.IsGenerated);

        private static int Surface(Chunk c, int x, int z) => Enumerable.Range(0, 128).Last(y => c.Blocks[x, y, z].BlockType == BlockTypes.Ground);

        // Job 1 (biomes): each chunk's biome is BiomesController's choice for its region; the same seed gives the same ground.
        [Fact]
        public void BiomesComeFromTheControllerAndTheSeed()
        {
            World("Seeded", 4242);
            Assert.Equal(4242, WorldController.RandomSeed);
            var first = Chunks.ToDictionary(c => c.Key.Key, c => (c.BiomeType, Surface(c, 3, 5), Surface(c, 12, 9)));
            foreach (var c in Chunks)
            {
                var id = BiomesController.GetBiomeId(c.Key);
                Assert.Equal(BiomesController.Current.GetBiomeTypeFromPoint((int)id.x, (int)id.y), c.BiomeType);
                Assert.Equal(c.BiomeType, BiomesController.Current.GetBiomeFromChunk(c.Key).BiomeType);
            }
            World("Seeded again", 4242);
            Assert.All(Chunks.Where(c => first.ContainsKey(c.Key.Key)), c => Assert.Equal(first[c.Key.Key], (c.BiomeType, Surface(c, 3, 5), Surface(c, 12, 9))));
        }

        // Job 1 (biomes): all 15 biomes come from BiomeFactory and build their ground from blocks of the pack.
        [Fact]
        public void EachBiomeBuildsItsOwnGround()
        {
            var play = World("All biomes", 7);
            foreach (BiomeTypes type in Enum.GetValues(typeof(BiomeTypes)))
            {
                var biome = BiomeFactory.GetBiome(type);
                Assert.Equal(type, biome.Type);
                var map = Enumerable.Range(0, 16).Select(_ => new float[16]).ToArray();
                biome.GenerateMap(map, 16, 16, 2, 3);
                Assert.Contains(map.SelectMany(m => m), v => v != 0);
                Assert.NotNull(BlockPackController.Current.GetBlockByKey(biome.GetBlockKey(1, 60, 1, 60, 2, 3)));
            }
            Assert.DoesNotContain("Failed to find", play.Log.ToString());
        }
    
        // Job 2 (terrain items): the trees a forest asks for stand with their pattern blocks, and the items are meshed.
        [Fact]
        public void TerrainItemsArePlacedWithTheirPatternsAndMeshed()
        {
            World("Forest", 11, BiomeTypes.Forest);
            int trees = 0;
            foreach (var c in Chunks)
            {
                for (int x = 0; x < 16; x++) for (int z = 0; z < 16; z++) for (int y = 1; y < 120; y++)
                {
                    if (c.GetBlockData(x, y, z) is BlockTypeTerrainItem t && t.PatternItemIndex == -1 && t.TerrainItem.TerrainItemCategory == TerrainItemCategories.Tree)
                    {
                        trees++;
                        var trunk = (BlockTypeTerrainItem)c.GetBlockData(x, y + 1, z);
                        Assert.Equal((0, t.TerrainItem), (trunk.PatternItemIndex, trunk.TerrainItem));
                    }
                }
                Assert.NotEmpty(c.FlowersMesh.Mesh.GetComponent<MeshFilter>().mesh.vertices);
            }
            Assert.True(trees > 10);
        }

        // Rule of job 2: a biome's item clusters follow the world position, so chunks side by side differ.
        [Fact]
        public void MeadowFlowersDifferFromChunkToChunk()
        {
            World("Meadow", 99, BiomeTypes.Meadow);
            TerrainItemTypes[] Flowers(string key)
            {
                var c = WorldController.Current.Chunks[key];
                return Enumerable.Range(0, 256).Select(i => c.Blocks[i / 16, c.HighestColumnPositions[i / 16][i % 16], i % 16].TerrainItemType).ToArray();
            }
            Assert.True(Flowers("0:0:0").Zip(Flowers("0:0:1")).Count(p => p.First == p.Second) < 128);
        }
    }
}
