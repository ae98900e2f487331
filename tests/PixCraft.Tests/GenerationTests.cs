/*
 * End-to-end checks of world generation and the environment: each test drives a Play host to
 * create or reload a world, steps frames through its Game, then reads the generated chunks and the
 * current controllers for biomes, clock, clouds, sunlight, villages and farming. World makes a
 * world from a seed and can force one biome; Hour and Plant set the clock or a plant's soil before
 * frames run. The controllers are shared statics, so every test starts from a world of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.TypesOfBlocks;
using JalleNor.PixCraft.World.Villages;
using PixCraft.Host;
using UnityEngine;
using Xunit;
using static Xunit.Assert;
using T = JalleNor.PixCraft.World.TerrainItems.TerrainItemTypes;

namespace PixCraft.Tests;

/// <summary>Generation and environment jobs.</summary>
public class GenerationTests
{
    static Play World(string name, int seed, BiomeTypes? only = null)
    {
        var play = new Play(name, seed: seed);
        ((System.Collections.IDictionary)typeof(BiomeFactory).GetField("Biomes", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null)).Clear(); // fresh biomes per world
        // A weight of 100 for the one biome is expected to give every chunk that biome, as the
        // distribution test checks.
        if (only != null) BiomesController.SaveBiomeDetails(new Dictionary<BiomeTypes, int> { [only.Value] = 100 });
        return play.Run("world " + name, "wait");
    }

    /// <summary>
    /// Chunk slots can be null or not yet generated; only generated chunks are checked.
    /// </summary>
    static IEnumerable<Chunk> Chunks => WorldController.Current.Chunks.Values.Where(c => c != null && c.IsGenerated);
    static Chunk At(int x, int z) => WorldController.Current.Chunks[x + ":0:" + z];
    /// <summary>
    /// A column index i from 0 to 255 maps to x = i / 16 and z = i % 16, so i = 37 gives column (2,
    /// 5); dy picks a block relative to the column's highest one, and -1 is the block beneath it.
    /// </summary>
    static Block Top(Chunk c, int i, int dy = 0) => c.Blocks[i / 16, c.HighestColumnPositions[i / 16][i % 16] + dy, i % 16];
    static BiomesController Biomes => BiomesController.Current;
    static GameTimeController Clock => GameTimeController.Current;
    static CloudController Cloud => UnityEngine.Object.FindObjectOfType<CloudController>();

    static void Hour(Play play, int hour)
    {
        // With zero seconds per game hour, the hour asked for is expected within 30 frames.
        Clock.SecondsInGameHour = 0;
        True(play.Game.FramesUntil(() => Clock.CurrentGameTime.Hour == hour, 30));
    }

    // Biomes: the region's choice; the same seed, the same ground.
    [Fact]
    public void BiomesFollowControllerAndSeed()
    {
        World("Seeded", 4242);
        (BiomeTypes, int) Ground(Chunk c) => (c.BiomeType, c.LowestColumnPositions[3][5]);
        // Keeps each chunk's biome and one column's lowest position, to compare against a second
        // world made from the same seed.
        var first = Chunks.ToDictionary(c => c.Key, Ground);
        All(Chunks, c => Equal(Biomes.GetBiomeTypeFromPoint((int)BiomesController.GetBiomeId(c.Key).x, (int)BiomesController.GetBiomeId(c.Key).y), c.BiomeType));
        World("Seeded again", 4242);
        All(Chunks.Where(c => first.ContainsKey(c.Key)), c => Equal(first[c.Key], Ground(c)));
        // The surface pattern follows the world position: chunk zero is not all one kind.
        foreach (var type in new[] { BiomeTypes.GrassLand, BiomeTypes.Swamp, BiomeTypes.Desert })
        {
            World("Ground " + type, 4242, type);
            // Chunk (0, 0)'s dry columns must show at least two different surface block keys.
            True(Enumerable.Range(0, 256).Select(i => Surface(At(0, 0), i)).Where(k => k >= 0).Distinct().Count() > 1, type + "");
        }
    }

    static int Surface(Chunk c, int i)
    {
        int y = Enumerable.Range(0, Chunk.ChunkSizeY).Last(y => c.Blocks[i / 16, y, i % 16].BlockType == BlockTypes.Ground);
        // Columns whose top ground is no more than one above the water level give -1 and are left
        // out.
        return y > WorldController.Current.WaterLevelYPos + 1 ? c.Blocks[i / 16, y, i % 16].BlockKey : -1;
    }

    // Terrain items: trees with patterns, flowers by place, meshed.
    [Fact]
    public void TerrainItemsPlacedAndMeshed()
    {
        World("Meadow", 99, BiomeTypes.Meadow);
        // 30720 = 16 x 120 x 16 blocks, walked as x = i / 1920, y = i % 120, z = i / 120 % 16, so
        // i = 2000 gives (1, 80, 0); only terrain item blocks that belong to a pattern are kept.
        var trees = Chunks.SelectMany(c => Enumerable.Range(0, 30720).Select(i => c.GetBlockData(i / 1920, i % 120, i / 120 % 16)))
            .OfType<BlockTypeTerrainItem>().Where(t => t.PatternItemIndex >= 0).ToList();
        NotEmpty(trees);
        All(trees, t => StartsWith("Tree", t.TerrainItem.Name));
        // Fewer than half of the 256 columns share an item type with the neighbouring chunk (0,
        // 1).
        True(Enumerable.Range(0, 256).Count(i => Top(At(0, 0), i).TerrainItemType == Top(At(0, 1), i).TerrainItemType) < 128);
        All(Chunks, c => NotEmpty(c.FlowersMesh.Mesh.GetComponent<MeshFilter>().mesh.vertices));
    }

    // Villages: pattern, chest and NPCs; saved and loaded back.
    [Fact]
    public void VillageBuiltSavedAndLoaded()
    {
        var play = World("Village", 21, BiomeTypes.GrassLand);
        // The second pass checks the same village again after the saved world is loaded back.
        for (int pass = 0; pass < 2; pass++)
        {
            WorldController.Current.EnableNeighborChunks(new Vector3(7, 0, 7));
            play.Game.FramesUntil(() => VillageController.Current.Villages.Count == 1, 300);
            var v = VillageController.Current.Villages[0];
            // Compares the chunk key, the tower item one block above the pattern's start, one
            // placed item and four NPCs.
            Equal((new ChunkKey(7, 0, 7), T.TallStoneTower, 1, 4), (v.Chunk.Key, v.Chunk.Blocks[1, v.PatternStartingPointOnChunk + 1, 1].TerrainItemType, v.Chunk.PlacedItems.Count, v.NPCs.Count));
            play.Run("press buttonMenu", "press buttonSaveAndExit").Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);
            True(File.Exists(ChunkSerializer.GetChunkSaveFileName(NewWorldManager.WorldDataPath, "7:0:7")));
            play.Run("world Village", "wait");
        }
    }

    static Chunk Plant(string world, out Vector3 at, int soil)
    {
        World(world, 21, BiomeTypes.GrassLand);
        var c = Chunks.First(c => c.PlantLocations.Count > 0);
        at = c.PlantLocations[0];
        // The soil block beneath the plant gets the moisture level asked for.
        c.Blocks[(int)at.x, (int)at.y - 1, (int)at.z].MoistureLevel = (byte)soil;
        Clock.SecondsInGameHour = 0;
        c.Controller.GetComponent<FarmingController>().StartFarmingPoller();
        return c;
    }

    // Farming: a plant drinks and grows each day; the chunk re-meshes.
    [Fact]
    public void PlantsDrinkAndGrowEachDay()
    {
        var c = Plant("Farm", out var at, 50);
        var p = (BlockTypePlant)c.GetBlockData(at); // rain may refill the ground
        // Starting from soil at 50, the soil is down to 49, the plant is at level 1 and stage 2,
        // and the chunk is marked dirty for re-meshing.
        Equal((1, 0, 49, T.Vegitation_Grass1_Stage2, true), (p.CurrentLevel, p.CurrentMoistureLevel, (int)c.GetBlockAt(at + Vector3.down).MoistureLevel, c.GetBlockAt(at).TerrainItemType, c.IsDirty));
        True(new Game().FramesUntil(() => p.CurrentMoistureLevel == 1, 5));
        True(new Game().FramesUntil(() => !c.IsDirty, 100));
    }

    // Rule of farming: a plant dies of drought; its seed germinates.
    [Fact]
    public void DryPlantDiesAndReseeds()
    {
        var c = Plant("Dry", out var at, 0);
        (bool, bool, BlockTypes) State() => (c.PlantLocations.Contains(at), c.SeedLocations.ContainsKey(at + Vector3.down), c.GetBlockAt(at).BlockType);
        // With dry soil the plant is gone, its block is empty and a seed sits in the soil beneath;
        // within five frames the seed is expected to become a plant again.
        Equal((false, true, BlockTypes.Empty), State());
        True(new Game().FramesUntil(() => State() == (true, false, BlockTypes.TerrainItem), 5));
    }

    // Weather: rain reaches chunks, clouds, sound and ground.
    [Fact]
    public void RainReachesChunksCloudsSoundGround()
    {
        var play = World("Volcano", 3, BiomeTypes.Volcanic).Run(Enumerable.Repeat("press buttonNext", 4).Append("frames 40").ToArray());
        var (region, sounds) = (At(0, 0).Controller.BiomeController, PlayerScopeSoundController.Current);
        // Sums the moisture of the block beneath each top block of chunk (0, 0).
        int Wet() => Enumerable.Range(0, 256).Sum(i => Top(At(0, 0), i, -1).MoistureLevel);
        int before = Wet();
        Hour(play, 17);
        True(region == sounds.CurrentBiome && region.IsRaining && Cloud.IsRaining && sounds.AudioSourceWeatherLooping.isPlaying && Wet() > before);
        All(region.ChunkKeys, k => True(At(k.X, k.Z).Controller.ChunkWeatherController.VolcanicParticleSystem.isPlaying));
        // A rainy hour's pick replaces the running rain: the ground drinks once an hour.
        var wet = Enumerable.Range(0, 256).Select(i => Top(At(0, 0), i, -1).MoistureLevel).ToArray();
        // At one second per game hour, two more hours are expected within 60 frames; over that
        // time no column's ground gains more than one level, and at least one gains exactly one.
        Clock.SecondsInGameHour = 1;
        True(play.Game.FramesUntil(() => Clock.CurrentGameTime.Hour == 19, 60));
        Equal(1, Enumerable.Range(0, 256).Max(i => Top(At(0, 0), i, -1).MoistureLevel - wet[i]));
    }

    // Rules of biomes and weather: biome from the distribution file; weather windows.
    [Fact]
    public void DistributionFileAndWeatherWindows()
    {
        var play = World("Windows", 3, BiomeTypes.Volcanic);
        All(Chunks, c => Equal(BiomeTypes.Volcanic, c.BiomeType));
        Hour(play, 16);
        // At hour 16 every region is raining, and at hour 20 none is.
        True(Biomes.Biomes.Values.All(r => r.IsRaining));
        Hour(play, 20);
        All(Biomes.Biomes.Values, r => False(r.IsRaining));
    }

    // Clouds, day and night: drift, rain, night light, time kept.
    [Fact]
    public void NightFallsOverChunksAndClouds()
    {
        var play = World("Night", 5, BiomeTypes.GrassLand);
        var (sun, cloud, mesh) = (SunlightController.Current, Cloud, Cloud.CloudMesh.GetComponent<MeshFilter>().mesh);
        var (cells, pos) = (mesh.vertices.Length, cloud.Pos.x);
        cloud.SetIsRaining(true);
        // While raining, the cloud mesh is expected to gain vertices within 400 frames and the
        // cloud to move toward higher x.
        True(cells > 0 && play.Game.FramesUntil(() => mesh.vertices.Length > cells, 400) && cloud.Pos.x > pos);
        int Light() => Enumerable.Range(0, 256).Max(i => Top(At(0, 0), i).BlockLightData?.LightLevel ?? 0);
        Equal(("DayTime", 11), (sun.Period + "", Light()));
        Hour(play, 23);
        // At hour 23, sunlight and top-block light both fall to 3, and the player's stored game
        // time reads 23:00.
        Equal(("NightTime", 3, 3, new DateTime(2000, 1, 1, 23, 0, 0)), (sun.Period + "", (int)sun.CurrentSunlightLevel, Light(), PlayerController.Current.PersistentPlayerProperties.CurrentGameTime));
        Equal(cloud.NightTimeColor, cloud.CloudMesh.GetComponent<MeshRenderer>().material.color);
    }
}
