/*
 * Each test opens a world with seed 12345 through Play, closes the welcome dialog, nudges the
 * player sideways and aims with the "look" command. The block highlighter then gives the targeted
 * block and the cell before its face. Helpers map a world position to a chunk and local
 * coordinates to read blocks and mesh vertex counts, so tests check both block data and rebuilt
 * meshes. Start must run first, as it sets p for every helper, and Dispose fails any test during
 * which the engine logged an error.
 */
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
using Xunit;

namespace PixCraft.Tests;

/// <summary>World jobs.</summary>
public class WorldTests : IDisposable
{
    /// <summary>
    /// "wait" followed by four Next presses closes the welcome dialog.
    /// </summary>
    static readonly string[] Welcome = new[] { "wait" }.Concat(Enumerable.Repeat("press buttonNext", 4)).ToArray();
    static WorldController W => WorldController.Current;
    static GameController G => GameController.Current;
    const string F = "frames 30";
    Play p;

    public void Dispose() => Assert.Empty(Engine.Errors);

    // A world with a fixed seed, the camera off the block edges; then Look.
    (Vector3 Target, Vector3 Front) Start(string world, float down = 60)
    {
        p = new Play(world, seed: 12345);
        // One frame of sideways input moves the camera off the block edges; 99 frames let it
        // settle.
        p.Run("world " + world).Run(Welcome).Run("hold Horizontal 1 1", "frames 99");
        return Look(down);
    }

    // The "look" command (a touch drag); gives the target and the place before its face.
    (Vector3 Target, Vector3 Front) Look(float down, float right = 0)
    {
        p.Run(FormattableString.Invariant($"look {down} {right}"));
        var h = W.BlockHighlighter.transform;
        // The highlighter's child sits on the target, and Front is the target mirrored through the
        // highlighter: 2·h − target. With h at (5,0,5.5) and the child at (5,0,5), Front is
        // (5,0,6).
        return (h.GetChild(0).position, h.position * 2 - h.GetChild(0).position);
    }

    static Chunk ChunkAt(Vector3 w, out (int x, int y, int z) l)
    {
        // One chunk size is added before the modulo and the division so that positions down to −s
        // give non-negative values. With s = 16: x = −3.2 floors to −4, shifted to 12, local 12,
        // chunk 0; x = 5 gives 21, local 5, chunk 1.
        int s = Chunk.ChunkSizeX, x = Mathf.FloorToInt(w.x) + s, z = Mathf.FloorToInt(w.z) + s;
        // World height is shifted by ChunkYPos into chunk-local height.
        l = (x % s, Mathf.FloorToInt(w.y) + (int)W.ChunkYPos, z % s);
        return W.Chunks[ChunkKey.GetChunkKey(x / s, 0, z / s)];
    }

    static Block At(Vector3 w) => ChunkAt(w, out var l).GetBlockAt(l.x, l.y, l.z);
    /// <summary>
    /// A changed vertex count shows that the chunk mesh was rebuilt.
    /// </summary>
    static int Vertices(Vector3 w) => ChunkAt(w, out _).Controller.GetComponent<MeshFilter>().mesh.vertexCount;

    // Aim (and rule: building at the sky does nothing).
    [Fact]
    public void Aim()
    {
        // Looking 80 up at the sky, placing and removing must do nothing: the highlighter stays
        // off and both counters stay 0.
        Start("Aim", -80);
        W.PlaceBlockAtCurrentPosition(true);
        W.RemoveBlockAtCurrentPosition();
        Assert.Equal((false, 0), (W.BlockHighlighter.activeSelf, G.NumberOfBlocksBuilt + G.NumberOfBlocksDestroyed));
        Assert.Equal(BlockTypes.Ground, At(Look(140).Target).BlockType);
        Assert.Equal((PlayerStates.Building, true), (W.CurrentPlayerState, Game.FindObject("buttonPlaceBlock").activeSelf));
    }

    // Build with a shape and rotation; the mesh is rebuilt. A tree built with a slope shape: each camera collider quad has its 4 corners.
    [Fact]
    public void Build()
    {
        var front = Start("Build").Front;
        int vertices = Vertices(front);
        // Opens the rotation panel, picks the Stair2 shape and UpLeft rotation, closes it and
        // builds.
        p.Run("press buttonBlockRotation", "press buttonShapeStair2", "press buttonRotationUpLeft", "press panelBlockRotation/buttonClose", "press buttonPlaceBlock", F);
        Assert.Equal((BlockShapes.Stair2, BlockRotationStates.UpLeft), (At(front).BlockShape, At(front).RotationState));
        // Waits up to 99 frames for the chunk mesh to be rebuilt.
        Assert.True(p.Game.FramesUntil(() => Vertices(front) != vertices, 99));
        p.Run("press buttonBlockRotation", "press buttonShapeSlopeHigh", "press panelBlockRotation/buttonClose");
        W.SetCurrentTerrainItemToBuildWith(TerrainItemTypes.Tree1);
        var tree = Look(-30).Front;
        p.Run("press buttonPlaceBlock", F);
        var camera = ChunkAt(tree, out _).Controller.CameraCollider.sharedMesh;
        // Each quad has 4 vertices and 6 triangle indices, so the index count is 3/2 of the vertex
        // count: 8 vertices give 12 indices.
        Assert.Equal((BlockShapes.SlopeHigh, camera.vertexCount * 3 / 2), (At(tree + Vector3.up).BlockShape, camera.triangles.Length));
    }

    // Paint a decal on the targeted face.
    [Fact]
    public void Paint()
    {
        var target = Start("Paint").Target;
        p.Run("press buttonPlaceDecal", F);
        Assert.Single(At(target).BlockDecalData.FaceOverrideDetails);
    }

    // Remove a block; mine a tree (two hits) for wood.
    [Fact]
    public void RemoveAndMine()
    {
        // Looking 30 down, the first target is ground that is removed next.
        var ground = Start("Mine", 30).Target;
        p.Run("press buttonDestroyBlock", F);
        Look(30);
        W.SetCurrentTerrainItemToBuildWith(TerrainItemTypes.Tree1);
        p.Run("press buttonPlaceBlock", F);
        var wood = Look(0).Target;
        // The first Mine press only enters the mining state; the second hit breaks the wood.
        p.Run("press buttonMine", F);
        Assert.Equal(PlayerStates.Mining, W.CurrentPlayerState);
        p.Run("press buttonMine", F);
        // NumberOfBlocksDestroyed stays at 1 from the removal, so mining the tree does not add to
        // it.
        Assert.Equal((BlockTypes.Empty, BlockTypes.Empty, 1, 1), (At(wood).BlockType, At(ground).BlockType, Inventory.Current.GetItemAmount(InventoryItemTypes.MiningMaterial, "Wood"), G.NumberOfBlocksDestroyed));
    }

    // Save and reload: block, decal, item, player come back.
    [Fact]
    public void SaveAndReload()
    {
        Start("Save");
        p.Run("press buttonPlaceBlock", F, "press buttonPlaceDecal", F);
        var built = Look(0).Target;
        Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Lamp");
        W.SetCurrentItemToBuildWith(ItemsController.Current.Items.FindIndex(i => i.Name == "Lamp"));
        Look(-20);
        p.Run("press buttonPlaceBlock", F);
        // Placing the lamp uses up the only one in the inventory.
        Assert.Equal(0, Inventory.Current.GetItemAmount(InventoryItemTypes.Item, "Lamp"));
        var camera = Camera.main.transform.position;
        p.Run("press buttonMenu", "press buttonSaveAndExit");
        p.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);
        p.Run("world Save").Run(Welcome);
        Assert.NotNull(At(built).BlockDecalData);
        // After reloading, exactly one placed item is back, and the camera is within 0.5 units of
        // where it was.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ItemController>());
        Assert.True((camera - Camera.main.transform.position).magnitude < 0.5f);
    }

    // Streaming: away, the changed chunk is saved and unloaded; back, it shows.
    // Rule of mining and saving: a mining material block's material is read back.
    [Fact]
    public void Streaming()
    {
        var (ore, front) = Start("Stream");
        p.Run("press buttonPlaceBlock", F);
        var c = ChunkAt(ore, out var l);
        // The block just built becomes an iron mining material, so its chunk has a change to save.
        c.AddMiningMaterialBlockAt(l.x, l.y, l.z, MiningMaterialTypes.Iron);
        Look(-60);
        // Flying up and then moving 300 frames forward takes the player far enough for that chunk
        // to be unloaded.
        p.Run("hold FlyUp 150", "hold Vertical 300 1", "frames 100");
        Assert.DoesNotContain(c.Key.Key, W.Chunks.Keys);
        p.Run("hold Vertical 300 -1", "frames 100");
        Assert.Equal(BlockTypes.Ground, At(front).BlockType);
        // After the chunk loads again, the block's material reads back as Iron.
        Assert.Equal(MiningMaterialTypes.Iron, ((IAttackableBlockType)ChunkAt(ore, out l).GetBlockData(l.x, l.y, l.z)).Material.Type);
    }

    // Lighting off: a torch lights nothing; on: it lights around it.
    [Fact]
    public void Lighting()
    {
        var air = Start("Light").Front + Vector3.up;
        W.SetCurrentTerrainItemToBuildWith(TerrainItemTypes.FireTorch1);
        p.Run("press buttonMenu", "press buttonDisableLighting", "press buttonResume", "press buttonPlaceBlock", F);
        // Lighting off is stored as 0 in PlayerPrefs, and the cell above the torch has no light
        // data.
        Assert.Equal((0, null), (PlayerPrefs.GetInt("LightingEnabled", 1), At(air).BlockLightData));
        p.Run("press buttonMenu", "press buttonEnableLighting", "press buttonResume", F);
        // Turning lighting back on lights that cell to the saturated level.
        Assert.Equal(W.SaturatedLightLevel, At(air).BlockLightData.LightLevelFromLight);
    }

    // Graphics level: PlayerPrefs, quality level, chunk material.
    [Fact]
    public void GraphicsLevel()
    {
        Start("Graphics");
        (int, int, string) Now() => (PlayerPrefs.GetInt("GraphicsLevel"), QualitySettings.GetQualityLevel(), W.Chunks.Values.First().Controller.GetComponent<MeshRenderer>().material.name);
        p.Run("press buttonMenu", "press panelGraphicsModes/buttonHigh");
        Assert.Equal((2, 2, "BlocksHigh"), Now());
        // Pressing Low then Medium gives level 1 with the low block material, so Medium uses
        // BlocksLow.
        p.Run("press panelGraphicsModes/buttonLow", "press panelGraphicsModes/buttonMedium");
        Assert.Equal((1, 1, "BlocksLow"), Now());
    }

    // Rule of removing: digging at a chunk edge shows the neighbour's face; dug down a stair to the right chunk, its wall stays after a reload.
    [Fact]
    public void ChunkEdge()
    {
        Start("Edge", 0);
        // Turns around and walks 22 frames to reach a chunk edge.
        Look(0, 180);
        p.Run("hold Vertical 22 1", "frames 20");
        var target = Look(60).Target;
        ChunkAt(target, out var l);
        int neighbour = Vertices(target + Vector3.back);
        p.Run("press buttonDestroyBlock");
        p.Game.FramesUntil(() => Vertices(target + Vector3.back) != neighbour, 400);
        // The target lies at local z 0, and the neighbouring chunk behind it gains 4 vertices, one
        // quad for its newly exposed face.
        Assert.Equal((0, neighbour + 4), (l.z, Vertices(target + Vector3.back)));
        // Turns right and keeps digging straight ahead until the target reaches x = ChunkSizeX,
        // the next chunk, with at most 30 tries.
        Vector3 dug = default, t = Look(0, -90).Target;
        for (int i = 0; i < 30 && t.x < Chunk.ChunkSizeX; i++, t = Look(0).Target)
        {
            p.Run("press buttonDestroyBlock", "frames 10");
            dug = t;
        }
        p.Run("press buttonMenu", "press buttonSaveAndExit");
        p.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);
        p.Run("world Edge").Run(Welcome);
        // A one-unit ray to the right from the last dug cell must still hit the wall on the chunk
        // camera layer after the reload.
        Assert.True(Physics.Raycast(new Ray(dug, Vector3.right), 1, 1 << MainScene.ChunkCameraLayer));
    }
}
