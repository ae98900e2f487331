using System;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World.TypesOfBlocks;
using JalleNor.PixCraft.World;
using PixCraft.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace PixCraft.Tests
{
    public class Issue6Tests
    {
        private readonly ITestOutputHelper _out;
        public Issue6Tests(ITestOutputHelper o) { _out = o; }

        /// <summary>A new world with a fixed seed (the world's settings file), past the welcome dialog.</summary>
        private static Play Start(string world, int seed = 12345)
        {
            var play = new Play(world);
            NewWorldManager.SetupNewWorld(world);
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(NewWorldManager.WorldDataPath, "pixcraft.set"), BitConverter.GetBytes(seed));
            return play.Run("world " + world, "wait", "press buttonNext", "press buttonNext", "press buttonNext", "press buttonNext", "frames 40", "hold Horizontal 1 1", "frames 60");
        }

        /// <summary>Looks down by a touch drag on the right of the screen, as the player's finger does.</summary>
        private static void LookDown(Play play, float degrees, float right = 0)
        {
            var touch = TouchInputController.Current;
            var centre = new Vector2(Screen.width * 0.6f, Screen.height * 0.5f);
            touch.OnPointerDown(new PointerEventData { position = centre });
            touch.OnDrag(new PointerEventData { position = centre, delta = new Vector2(right * 5, -degrees * 5) });
            play.Game.Frames(1);
        }

        /// <summary>The chunk holding a world position, and the position inside it.</summary>
        private static Chunk ChunkAt(Vector3 w, out (int x, int y, int z) local)
        {
            var wc = WorldController.Current;
            var p = w + new Vector3(Chunk.ChunkSizeX * wc.VisibleRange / 2, (int)wc.ChunkYPos, Chunk.ChunkSizeZ * wc.VisibleRange / 2);
            int cx = Mathf.FloorToInt(p.x / Chunk.ChunkSizeX), cz = Mathf.FloorToInt(p.z / Chunk.ChunkSizeZ);
            local = (Mathf.FloorToInt(p.x) - cx * Chunk.ChunkSizeX, Mathf.FloorToInt(p.y), Mathf.FloorToInt(p.z) - cz * Chunk.ChunkSizeZ);
            return wc.Chunks[ChunkKey.GetChunkKey(cx, 0, cz)];
        }

        private static Block BlockAt(Vector3 w) => ChunkAt(w, out var l).GetBlockAt(l.x, l.y, l.z);

        private static int Vertices(Vector3 w) => ChunkAt(w, out _).Controller.GetComponent<MeshFilter>().mesh.vertexCount;

        /// <summary>The centre of the targeted block and of the empty place in front of the targeted face.</summary>
        private static (Vector3 Target, Vector3 Front) Targeted()
        {
            var h = WorldController.Current.BlockHighlighter.transform;
            var target = h.GetChild(0).position;
            return (target, target + (h.position - target) * 2);
        }

        // Job 1, aim: the crosshair ray finds the ground; the highlighter, the player state and the build buttons follow.
        [Fact]
        public void AimAtTheGroundTargetsABlock()
        {
            var play = Start("Aim");
            LookDown(play, 60);
            play.Run("frames 2");
            Assert.True(WorldController.Current.BlockHighlighter.activeSelf);
            Assert.NotEqual(BlockTypes.Empty, BlockAt(Targeted().Target).BlockType);
            Assert.Contains(WorldController.Current.CurrentPlayerState, new[] { PlayerStates.Building, PlayerStates.Mining });
            Assert.True(LevelCanvasController.Current.buttonPlaceBlock.gameObject.activeSelf || LevelCanvasController.Current.buttonMine.gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        // Job 2, build: the block shape and rotation buttons, then the place button; the rebuilt chunk is targeted one block higher.
        [Fact]
        public void BuildPlacesTheBlockWithShapeAndRotation()
        {
            var play = Start("Build");
            play.Run("press buttonBlockRotation", "press buttonShapeStair2", "press buttonRotationUpLeft", "press panelBlockRotation/buttonClose");
            LookDown(play, 60);
            var (_, front) = Targeted();
            int vertices = Vertices(front);
            play.Run("press buttonPlaceBlock", "frames 10");
            var placed = BlockAt(front);
            Assert.Equal(BlockTypes.Ground, placed.BlockType);
            Assert.Equal(BlockShapes.Stair2, placed.BlockShape);
            Assert.Equal(BlockRotationStates.UpLeft, placed.RotationState);
            Assert.NotEqual(vertices, Vertices(front));
            Assert.Equal(1, GameController.Current.NumberOfBlocksBuilt);
            Assert.Empty(Engine.Errors);
        }


        // Job 3, paint: the decal button sets the current block's tile on the targeted face.
        [Fact]
        public void PaintSetsADecalOnTheTargetedFace()
        {
            var play = Start("Paint");
            LookDown(play, 60);
            var (target, _) = Targeted();
            play.Run("press buttonPlaceDecal", "frames 10");
            Assert.Single(BlockAt(target).BlockDecalData.FaceOverrideDetails);
            Assert.Equal(1, GameController.Current.NumberOfDecalsPlaced);
            Assert.Empty(Engine.Errors);
        }

        // Job 4, remove: the destroy button empties the targeted block.
        [Fact]
        public void RemoveEmptiesTheTargetedBlock()
        {
            var play = Start("Remove");
            LookDown(play, 60);
            var (target, _) = Targeted();
            play.Run("press buttonDestroyBlock", "frames 10");
            Assert.Equal(BlockTypes.Empty, BlockAt(target).BlockType);
            Assert.Equal(1, GameController.Current.NumberOfBlocksDestroyed);
            Assert.Empty(Engine.Errors);
        }

        // Job 4, mine: a tree built in front is attacked twice with the mine button; its wood goes to the inventory.
        [Fact]
        public void MiningATreeCollectsWood()
        {
            var play = Start("Mine");
            LookDown(play, 60);
            WorldController.Current.SetCurrentTerrainItemToBuildWith(TerrainItemTypes.Tree1);
            play.Run("press buttonPlaceBlock", "frames 10");
            Assert.Equal(PlayerStates.Mining, WorldController.Current.CurrentPlayerState);
            var wood = Targeted().Target;
            Assert.Equal(BlockTypes.TerrainItem, BlockAt(wood).BlockType);
            play.Run("press buttonMine", "frames 10", "press buttonMine", "frames 10");
            Assert.Equal(BlockTypes.Empty, BlockAt(wood).BlockType);
            Assert.Equal(1, Inventory.Current.GetItemAmount(InventoryItemTypes.MiningMaterial, "Wood"));
            Assert.Equal(1, GameController.Current.AmountOfWoodMined);
            Assert.Empty(Engine.Errors);
        }

        // Job 5, save and reload: built, painted and removed blocks, a placed item and the player's place come back.
        [Fact]
        public void SavedWorldComesBackAsLeft()
        {
            var play = Start("Save");
            LookDown(play, 60);
            var (target, front) = Targeted();
            play.Run("press buttonPlaceBlock", "frames 10", "press buttonPlaceDecal", "frames 10");
            var (built, _) = Targeted();
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Lamp", 1);
            WorldController.Current.SetCurrentItemToBuildWith(ItemsController.Current.Items.FindIndex(i => i.Name == "Lamp"));
            LookDown(play, -20);
            var (_, itemPlace) = Targeted();
            play.Run("press buttonPlaceBlock", "frames 10");
            var camera = Camera.main.transform.position;
            int items = UnityEngine.Object.FindObjectsOfType<ItemController>().Length;
            play.Run("press buttonMenu", "press buttonSaveAndExit");
            Assert.True(play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager));
            play.Run("world Save", "wait", "press buttonNext", "press buttonNext", "press buttonNext", "press buttonNext");
            Assert.Equal(BlockTypes.Ground, BlockAt(front).BlockType);
            Assert.NotNull(BlockAt(built).BlockDecalData);
            Assert.Equal(items, UnityEngine.Object.FindObjectsOfType<ItemController>().Length);
            Assert.True(Vector3.Distance(camera, Camera.main.transform.position) < 0.5f);
            Assert.Empty(Engine.Errors);
        }

        // Job 6, streaming: walking far away unloads (and saves) the changed chunk and loads new ones; coming back shows the change.
        [Fact]
        public void WalkingAwayAndBackKeepsTheChange()
        {
            var play = Start("Stream");
            LookDown(play, 60);
            var (_, front) = Targeted();
            play.Run("press buttonPlaceBlock", "frames 10");
            var key = ChunkAt(front, out _).Key.Key;
            LookDown(play, -60);
            play.Run("hold FlyUp 150", "hold Vertical 300 1", "frames 100");
            Assert.DoesNotContain(key, WorldController.Current.Chunks.Keys);
            Assert.True(System.IO.File.Exists(ChunkSerializer.GetChunkSaveFileName(NewWorldManager.WorldDataPath, key)));
            play.Run("hold Vertical 300 -1", "frames 100");
            Assert.Equal(BlockTypes.Ground, BlockAt(front).BlockType);
            Assert.Empty(Engine.Errors);
        }

        // Job 7, lighting: with lighting off (options panel) a torch lights nothing; turned on, the recalculation lights the blocks around it.
        [Fact]
        public void LightingOnLightsTheBlocksAroundATorch()
        {
            var play = Start("Light");
            LookDown(play, 60);
            var (_, front) = Targeted();
            play.Run("press buttonMenu", "press buttonDisableLighting", "press buttonResume");
            Assert.Equal(0, PlayerPrefs.GetInt("LightingEnabled", 1));
            WorldController.Current.SetCurrentTerrainItemToBuildWith(TerrainItemTypes.FireTorch1);
            play.Run("press buttonPlaceBlock", "frames 10");
            Assert.Null(BlockAt(front + Vector3.up).BlockLightData);
            play.Run("press buttonMenu", "press buttonEnableLighting", "press buttonResume", "frames 10");
            Assert.Equal(WorldController.Current.SaturatedLightLevel, BlockAt(front + Vector3.up).BlockLightData.LightLevelFromLight);
            Assert.True(ChunkAt(front, out var l).IsLightSource(l.x, l.y, l.z));
            Assert.Empty(Engine.Errors);
        }

        // Job 8, graphics level: the options' buttons keep the level in PlayerPrefs, set the quality level and the chunks' material.
        [Fact]
        public void GraphicsLevelSetsQualityAndChunkMaterials()
        {
            var play = Start("Graphics");
            string Material() => WorldController.Current.Chunks.Values.First(c => c != null && c.Controller != null).Controller.GetComponent<MeshRenderer>().material.name;
            play.Run("press buttonMenu", "press panelGraphicsModes/buttonHigh");
            Assert.Equal((2, 2, "BlocksHigh"), (PlayerPrefs.GetInt("GraphicsLevel", -1), QualitySettings.GetQualityLevel(), Material()));
            play.Run("press panelGraphicsModes/buttonMedium");
            Assert.Equal((1, 1, "BlocksLow"), (PlayerPrefs.GetInt("GraphicsLevel", -1), QualitySettings.GetQualityLevel(), Material()));
            play.Run("press panelGraphicsModes/buttonLow");
            Assert.Equal((0, 0), (PlayerPrefs.GetInt("GraphicsLevel", -1), QualitySettings.GetQualityLevel()));
            Assert.Empty(Engine.Errors);
        }

        // Rule (build, remove): digging at a chunk edge rebuilds the neighbour chunk, which shows its face behind the hole.
        [Fact]
        public void DiggingAtAChunkEdgeShowsTheNeighboursFace()
        {
            var play = Start("Edge");
            LookDown(play, 0, 180);
            play.Run("hold Vertical 22 1", "frames 20");
            LookDown(play, 60);
            var (target, _) = Targeted();
            ChunkAt(target, out var l);
            Assert.Equal(0, l.z);
            int neighbour = Vertices(target + Vector3.back);
            play.Run("press buttonDestroyBlock", "frames 10");
            Assert.Equal(BlockTypes.Empty, BlockAt(target).BlockType);
            Assert.Equal(neighbour + 4, Vertices(target + Vector3.back));
            Assert.Empty(Engine.Errors);
        }

        // Rule (mine, save and reload): a mining material block keeps its material in the saved chunk and is mined after the reload.
        [Fact]
        public void MiningMaterialIsKeptAcrossAReload()
        {
            var play = Start("Ore");
            LookDown(play, 60);
            var (target, _) = Targeted();
            var chunk = ChunkAt(target, out var l);
            chunk.AddMiningMaterialBlockAt(l.x, l.y, l.z, MiningMaterialTypes.Iron);
            play.Run("press buttonMenu", "press buttonSaveAndExit");
            play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);
            play.Run("world Ore", "wait", "press buttonNext", "press buttonNext", "press buttonNext", "press buttonNext", "frames 5");
            Assert.Equal(BlockTypes.MinedMaterial, BlockAt(target).BlockType);
            Assert.Equal(PlayerStates.Mining, WorldController.Current.CurrentPlayerState);
            play.Run("press buttonMine", "frames 10", "press buttonMine", "frames 10");
            Assert.Equal(BlockTypes.Empty, BlockAt(target).BlockType);
            Assert.Equal(1, Inventory.Current.GetItemAmount(InventoryItemTypes.MiningMaterial, "Iron"));
            Assert.Empty(Engine.Errors);
        }

        // Rule (build, paint, remove): with nothing targeted (the sky) the build, decal and destroy calls do nothing.
        [Fact]
        public void BuildingWithNothingTargetedIsHarmless()
        {
            var play = Start("Sky");
            LookDown(play, -80);
            Assert.False(WorldController.Current.BlockHighlighter.activeSelf);
            WorldController.Current.PlaceBlockAtCurrentPosition(true);
            WorldController.Current.PlaceBlockAtCurrentPosition(false);
            WorldController.Current.RemoveBlockAtCurrentPosition();
            play.Run("frames 5");
            Assert.Equal(0, GameController.Current.NumberOfBlocksBuilt + GameController.Current.NumberOfDecalsPlaced + GameController.Current.NumberOfBlocksDestroyed);
            Assert.Empty(Engine.Errors);
        }
    }
}
