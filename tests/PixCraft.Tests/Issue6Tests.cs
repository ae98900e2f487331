using System;
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.World.TypesOfBlocks;
using PixCraft.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PixCraft.Tests;

/// <summary>Issue 6, the world jobs. Worlds have a fixed seed; the camera stands off the block edges.</summary>
public class Issue6Tests : IDisposable
{
    static readonly string[] Welcome = { "wait", "press buttonNext", "press buttonNext", "press buttonNext", "press buttonNext", "frames 5" };
    static WorldController W => WorldController.Current;
    static GameController G => GameController.Current;
    Play p;

    public void Dispose() => Assert.Empty(Engine.Errors);

    (Vector3 Target, Vector3 Front) Start(string world, float down = 60)
    {
        p = new Play(world);
        NewWorldManager.SetupNewWorld(world);
        File.WriteAllBytes(Path.Combine(NewWorldManager.WorldDataPath, "pixcraft.set"), BitConverter.GetBytes(12345));
        p.Run("world " + world).Run(Welcome).Run("frames 40", "hold Horizontal 1 1", "frames 60");
        return Look(down);
    }

    /// <summary>A touch drag on the right of the screen turns the camera; then the targeted block and the place before its face.</summary>
    (Vector3 Target, Vector3 Front) Look(float down, float right = 0)
    {
        var at = new PointerEventData { position = new Vector2(Screen.width * 0.6f, Screen.height * 0.5f), delta = new Vector2(right, -down) * 5 };
        TouchInputController.Current.OnPointerDown(at);
        TouchInputController.Current.OnDrag(at);
        p.Game.Frames(2);
        var h = W.BlockHighlighter.transform;
        var t = h.GetChild(0).position;
        return (t, t + (h.position - t) * 2);
    }

    static Chunk ChunkAt(Vector3 w, out (int x, int y, int z) l)
    {
        int s = Chunk.ChunkSizeX, x = Mathf.FloorToInt(w.x) + s, z = Mathf.FloorToInt(w.z) + s, cx = Mathf.FloorToInt(x / (float)s), cz = Mathf.FloorToInt(z / (float)s);
        l = (x - cx * s, Mathf.FloorToInt(w.y) + (int)W.ChunkYPos, z - cz * s);
        return W.Chunks[ChunkKey.GetChunkKey(cx, 0, cz)];
    }

    /// <summary>Save and exit from the menu, then continue the world.</summary>
    void Continue(string world)
    {
        p.Run("press buttonMenu", "press buttonSaveAndExit");
        Assert.True(p.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager));
        p.Run("world " + world).Run(Welcome);
    }

    static Block At(Vector3 w) => ChunkAt(w, out var l).GetBlockAt(l.x, l.y, l.z);
    static int Vertices(Vector3 w) => ChunkAt(w, out _).Controller.GetComponent<MeshFilter>().mesh.vertexCount;

    // Job 1, aim: looking at the sky targets nothing and build calls do nothing (rule); looking down targets a ground block.
    [Fact]
    public void Aim()
    {
        Start("Aim", -80);
        W.PlaceBlockAtCurrentPosition(true);
        W.PlaceBlockAtCurrentPosition(false);
        W.RemoveBlockAtCurrentPosition();
        Assert.Equal((false, 0), (W.BlockHighlighter.activeSelf, G.NumberOfBlocksBuilt + G.NumberOfDecalsPlaced + G.NumberOfBlocksDestroyed));
        Assert.Equal(BlockTypes.Ground, At(Look(140).Target).BlockType);
        Assert.Equal((true, PlayerStates.Building, true), (W.BlockHighlighter.activeSelf, W.CurrentPlayerState, Game.FindObject("buttonPlaceBlock").activeSelf));
    }

    // Job 2, build: the shape and rotation buttons, then the place button; the chunk mesh is rebuilt.
    [Fact]
    public void Build()
    {
        var front = Start("Build").Front;
        int vertices = Vertices(front);
        p.Run("press buttonBlockRotation", "press buttonShapeStair2", "press buttonRotationUpLeft", "press panelBlockRotation/buttonClose", "press buttonPlaceBlock", "frames 10");
        Assert.Equal((BlockTypes.Ground, BlockShapes.Stair2, BlockRotationStates.UpLeft), (At(front).BlockType, At(front).BlockShape, At(front).RotationState));
        Assert.NotEqual(vertices, Vertices(front));
    }

    // Job 3, paint: the decal button sets a tile on the targeted face.
    [Fact]
    public void Paint()
    {
        var target = Start("Paint").Target;
        p.Run("press buttonPlaceDecal", "frames 10");
        Assert.Single(At(target).BlockDecalData.FaceOverrideDetails);
    }

    // Job 4, remove and mine: the destroy button empties a block; a tree built in front takes two hits and gives wood.
    [Fact]
    public void RemoveAndMine()
    {
        var ground = Start("Mine", 30).Target;
        p.Run("press buttonDestroyBlock", "frames 10");
        Look(30);
        W.SetCurrentTerrainItemToBuildWith(TerrainItemTypes.Tree1);
        p.Run("press buttonPlaceBlock", "frames 10");
        var wood = Look(0).Target;
        p.Run("press buttonMine", "frames 10");
        Assert.Equal((PlayerStates.Mining, BlockTypes.TerrainItem), (W.CurrentPlayerState, At(wood).BlockType));
        p.Run("press buttonMine", "frames 10");
        Assert.Equal((BlockTypes.Empty, BlockTypes.Empty), (At(wood).BlockType, At(ground).BlockType));
        Assert.Equal((1, 1, 1), (Inventory.Current.GetItemAmount(InventoryItemTypes.MiningMaterial, "Wood"), G.AmountOfWoodMined, G.NumberOfBlocksDestroyed));
    }

    // Job 5, save and reload: a built and painted block, a placed item and the player's place come back.
    [Fact]
    public void SaveAndReload()
    {
        Start("Save");
        p.Run("press buttonPlaceBlock", "frames 10", "press buttonPlaceDecal", "frames 10");
        var built = Look(0).Target;
        Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Lamp", 1);
        W.SetCurrentItemToBuildWith(ItemsController.Current.Items.FindIndex(i => i.Name == "Lamp"));
        Look(-20);
        p.Run("press buttonPlaceBlock", "frames 10");
        var camera = Camera.main.transform.position;
        Continue("Save");
        Assert.True(At(built).BlockType == BlockTypes.Ground && At(built).BlockDecalData != null);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ItemController>());
        Assert.True(Vector3.Distance(camera, Camera.main.transform.position) < 0.5f);
    }

    // Rule (mine, save and reload): a mining material block's material is read back from the saved chunk; it is mined after.
    [Fact]
    public void MiningMaterialKept()
    {
        var ore = Start("Ore").Target;
        ChunkAt(ore, out var l).AddMiningMaterialBlockAt(l.x, l.y, l.z, MiningMaterialTypes.Iron);
        Continue("Ore");
        p.Run("press buttonMine", "frames 10", "press buttonMine", "frames 10");
        Assert.Equal((BlockTypes.Empty, 1), (At(ore).BlockType, Inventory.Current.GetItemAmount(InventoryItemTypes.MiningMaterial, "Iron")));
    }

    // Job 6, streaming: flying far away saves and unloads the changed chunk; coming back shows the change.
    [Fact]
    public void Streaming()
    {
        var front = Start("Stream").Front;
        p.Run("press buttonPlaceBlock", "frames 10");
        var key = ChunkAt(front, out _).Key.Key;
        Look(-60);
        p.Run("hold FlyUp 150", "hold Vertical 300 1", "frames 100");
        Assert.DoesNotContain(key, W.Chunks.Keys);
        Assert.True(File.Exists(ChunkSerializer.GetChunkSaveFileName(NewWorldManager.WorldDataPath, key)));
        p.Run("hold Vertical 300 -1", "frames 100");
        Assert.Equal(BlockTypes.Ground, At(front).BlockType);
    }

    // Job 7, lighting: with lighting off (options) a torch lights nothing; turned on, the recalculation lights around it.
    [Fact]
    public void Lighting()
    {
        var air = Start("Light").Front + Vector3.up;
        W.SetCurrentTerrainItemToBuildWith(TerrainItemTypes.FireTorch1);
        p.Run("press buttonMenu", "press buttonDisableLighting", "press buttonResume", "press buttonPlaceBlock", "frames 10");
        Assert.Equal((0, null), (PlayerPrefs.GetInt("LightingEnabled", 1), At(air).BlockLightData));
        p.Run("press buttonMenu", "press buttonEnableLighting", "press buttonResume", "frames 10");
        Assert.Equal(W.SaturatedLightLevel, At(air).BlockLightData.LightLevelFromLight);
    }

    // Job 8, graphics level: the options' buttons keep the level in PlayerPrefs, set the quality level and the chunk material.
    [Fact]
    public void GraphicsLevel()
    {
        Start("Graphics");
        (int, int, string) Now() => (PlayerPrefs.GetInt("GraphicsLevel", -1), QualitySettings.GetQualityLevel(),
            W.Chunks.Values.First(c => c?.Controller != null).Controller.GetComponent<MeshRenderer>().material.name);
        p.Run("press buttonMenu", "press panelGraphicsModes/buttonHigh");
        Assert.Equal((2, 2, "BlocksHigh"), Now());
        p.Run("press panelGraphicsModes/buttonMedium");
        Assert.Equal((1, 1, "BlocksLow"), Now());
        p.Run("press panelGraphicsModes/buttonLow");
        Assert.Equal(0, QualitySettings.GetQualityLevel());
    }

    // Rule (remove, build): digging at a chunk edge rebuilds the neighbour chunk, which shows its face behind the hole.
    [Fact]
    public void ChunkEdge()
    {
        Start("Edge", 0);
        Look(0, 180);
        p.Run("hold Vertical 22 1", "frames 20");
        var target = Look(60).Target;
        ChunkAt(target, out var l);
        int neighbour = Vertices(target + Vector3.back);
        p.Run("press buttonDestroyBlock", "frames 10");
        Assert.Equal((0, neighbour + 4), (l.z, Vertices(target + Vector3.back)));
    }
}
