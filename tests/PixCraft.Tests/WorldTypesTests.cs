/*
 * Checks world value types without a running scene: ChunkKey parsing, equality and packing,
 * uniqueness of packed light positions, Perlin noise continuity across chunk borders, and that
 * BiomeFactory hands back one cached biome per type.
 */
using System;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Util;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.World.Generation;
using JalleNor.PixCraft.World.Villages;
using UnityEngine;
using Xunit;

public class WorldTypesTests
{
    [Fact]
    public void ChunkKeyParsesPacksAndCompares()
    {
        var key = new ChunkKey("-3:0:12");
        Assert.Equal(new ChunkKey(-3, 0, 12), key);
        Assert.Equal("-3:0:12", key.Key);
        Assert.Equal(key.GetHashCode(), new ChunkKey(new Vector3(-3, 0, 12)).GetHashCode());
        // Components are floored: −0.5 → −1, 2.5 → 2, 0.5 → 0.
        Assert.Equal(new ChunkKey(-1, 2, 0), new ChunkKey(new Vector3(-0.5f, 2.5f, 0.5f)));
        Assert.NotEqual(new ChunkKey(1, 2, 3), new ChunkKey(3, 2, 1));
        // A default village key, like ChunkKey.Empty, is not the 0:0:0 chunk.
        Assert.True(default(VillageSaveData).Key != new ChunkKey(0, 0, 0));
        Assert.True(ChunkKey.Empty != new ChunkKey(0, 0, 0));
        int x = 0, y = 0, z = 0;
        ChunkKey.UnpackKey(ChunkKey.GetPackedKey(15, 127, 9), ref x, ref y, ref z);
        Assert.Equal((15, 127, 9), (x, y, z));
    }

    [Fact]
    public void PackedLightPositionsAreUniqueAndNeverZero()
    {
        // Seeding the set with 0 makes a packed value of 0 fail Add as a duplicate.
        var seen = new HashSet<int> { 0 };
        for (int x = -16; x < 32; x++)
            for (int y = 0; y < 128; y += 7)
                for (int z = -16; z < 32; z++)
                    Assert.True(seen.Add(new Vector3(x, y, z).ToPackedInt()));
    }

    [Fact]
    public void NoiseJoinsAcrossChunkBorder()
    {
        var noise = new PerlinNoiseFBM();
        noise.Init();
        float[][] left = Map(16), right = Map(16), point = Map(1);
        // Offsets count in whole maps: left is at column 4 and right at column 5, so they are
        // neighbours.
        noise.Generate(left, 16, 16, 4, -2, 16, 0.25f, 2.2f);
        noise.Generate(right, 16, 16, 5, -2, 16, 0.25f, 2.2f);
        for (int j = 0; j < 16; j++)
        {
            // A 1×1 map's offsets are single samples: 80 = 5·16 and −32 + j = −2·16 + j, so with j
            // = 3 the point lands exactly on right[0][3].
            noise.Generate(point, 1, 1, 80, -32 + j, 16, 0.25f, 2.2f);
            Assert.Equal(right[0][j], point[0][0]);
            // Edge columns of the two neighbours differ by at most 0.2, so the terrain joins
            // without a step.
            Assert.InRange(right[0][j] - left[15][j], -0.2f, 0.2f);
            Assert.InRange(left[15][j], -1f, 1f);
        }
    }

    [Fact]
    public void FactoryGivesEveryBiomeOnce()
    {
        // A BlockPackController with an empty pack list is set up before any biome is built.
        BlockPackController.Current = new GameObject().AddComponent<BlockPackController>();
        BlockPackController.Current.Packs = new List<BlockPack>();
        foreach (BiomeTypes type in Enum.GetValues(typeof(BiomeTypes)))
        {
            IBiome biome = BiomeFactory.GetBiome(type);
            Assert.Equal(type, biome.Type);
            // Asking twice returns the same instance.
            Assert.Same(biome, BiomeFactory.GetBiome(type));
        }
    }

    private static float[][] Map(int size)
    {
        var map = new float[size][];
        for (int i = 0; i < size; i++)
            map[i] = new float[size];
        return map;
    }
}
