/*
 * Unit tests that build single gameplay types directly: random item choice by rarity, an NPC
 * switching states, localization lookups and language refreshes, and when the map controller may
 * make a chunk's segment and how it reads a saved one back.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using UnityEngine;
using Xunit;

public class GameplayTypesTests
{
    /// <summary>
    /// An NPC state steered by the test: it reports complete once Done is set, and each update
    /// hands back Next.
    /// </summary>
    private class TestState : INPCState
    {
        public bool Done;
        public INPCState Next;
        public bool IsComplete { get { return Done; } }
        public void Initiate(NPC npc) { }
        public INPCState Update(NPC npc) { return Next; }
    }

    /// <summary>
    /// Counts RefreshLanguage calls, so the test can see how often a language change reaches a
    /// component.
    /// </summary>
    private class TestComponent : LocalizedUIComponent
    {
        public int Refreshed;
        public override void RefreshLanguage() { Refreshed++; }
    }

    [Fact]
    public void RandomItemHasTheAskedRarity()
    {
        var items = new ItemsController();
        items.Items = new List<Item>
        {
            new Item { Name = "a", RarityType = ItemRarityTypes.Common },
            new Item { Name = "b", RarityType = ItemRarityTypes.Rare },
            new Item { Name = "c", RarityType = ItemRarityTypes.Rare },
        };
        // Fifty draws, so any draw of the common item fails the test; a rarity that no item has
        // gives null.
        for (int i = 0; i < 50; i++)
            Assert.Equal(ItemRarityTypes.Rare, items.GetRandomItem(ItemRarityTypes.Rare).RarityType);
        Assert.Null(items.GetRandomItem(ItemRarityTypes.Legendary));
    }

    [Fact]
    public void NPCTakesTheReturnedStateAndFallsBackToIdleWhenComplete()
    {
        var npc = new NPC();
        var next = new TestState();
        npc.SetState(new TestState { Next = next });
        // The first update takes the state handed back; the second gets null from next, and the
        // NPC is expected to keep next rather than drop it.
        npc.Update();
        Assert.Same(next, npc.CurrentState);
        npc.Update();
        Assert.Same(next, npc.CurrentState);
        next.Done = true;
        npc.Update();
        Assert.IsType<NPCStateIdle>(npc.CurrentState);
    }

    [Fact]
    public void LocalizationFollowsTheGameLanguageAndGivesMissingKeysBack()
    {
        var localization = new GameObject().AddComponent<LocalizationController>();
        var component = new GameObject().AddComponent<TestComponent>();
        var properties = new PersistentPlayerProperties();

        // Each of the two language changes is expected to refresh the component once, giving the
        // count of two checked below.
        properties.Language = SystemLanguage.ChineseTraditional;
        Assert.Equal("購買", localization.GetValue("text.Buy"));
        Assert.Equal("text.NoSuchKey", localization.GetValue("text.NoSuchKey"));
        properties.Language = SystemLanguage.Unknown;
        Assert.Equal(Application.systemLanguage, localization.GetGameLanguage());
        Assert.Equal(2, component.Refreshed);
    }

    [Fact]
    public void MapSegmentCanBeMadeOnlyForALoadedUnmappedChunk()
    {
        NewWorldManager.SetWorldToLoad(9001, "map test");
        // Maps left by an earlier run of world 9001 would make the chunk count as mapped, so the
        // folder is cleared first.
        string maps = Path.Combine(NewWorldManager.WorldDataPath, "maps");
        if (Directory.Exists(maps))
            Directory.Delete(maps, true);
        WorldController.Current = new WorldController();
        var map = new MapController();
        var key = new ChunkKey(2, 0, -3);

        Assert.False(map.CanGenerateMapSegment(key, true));
        // A loaded chunk; its blocks are not read here.
        WorldController.Current.Chunks[key.Key] = (Chunk)RuntimeHelpers.GetUninitializedObject(typeof(Chunk));
        Assert.True(map.CanGenerateMapSegment(key, true));
        Assert.Null(map.GetMapSegment(key, true));

        // A segment mapped earlier, kept with the world: 16x16 block colours.
        Directory.CreateDirectory(maps);
        // Three colour bytes for each of the 16 by 16 blocks; only the first block's red byte is
        // set, so that block reads red and every other block black.
        var colors = new byte[16 * 16 * 3];
        colors[0] = 255;
        File.WriteAllBytes(Path.Combine(maps, "map_2_-3_ground.map"), colors);
        // The file name carries the chunk's x and z; with the file present the true layer counts
        // as mapped and the false layer does not.
        Assert.False(map.CanGenerateMapSegment(key, true));
        Assert.True(map.CanGenerateMapSegment(key, false));
        Texture2D segment = new MapController().GetMapSegment(key, true);
        // 256 pixels over 16 blocks is 16 pixels a block, so pixel (15, 15) still lies in the
        // first block and pixel (16, 0) in the second.
        Assert.Equal(256, segment.width);
        Assert.Equal(Color.red, segment.GetPixel(15, 15));
        Assert.Equal(Color.black, segment.GetPixel(16, 0));
    }
}
