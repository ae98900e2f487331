using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Items.Mapping;
using JalleNor.PixCraft.Mapping;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Villages;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PixCraft.Tests
{
    /// <summary>Issue 10: the map, map paper and map markers.</summary>
    public class Issue10Tests
    {
        private static Play Start(string world, string data = null)
        {
            var play = new Play(world, data).Run("world " + world, "wait");
            for (int i = 0; i < 30 && LevelCanvasController.Current.panelText.gameObject.activeSelf; i++)
                play.Run("press buttonNext", "frames 2");
            return play;
        }

        private static PanelMap Map => PanelMap.Current;

        /// <summary>The map segment under a point of the screen.</summary>
        private static Image SegmentAt(Vector3 p) => Map.Map.SelectMany(c => c).Single(s =>
            s.transform.position.x <= p.x && p.x < s.transform.position.x + 256 && s.transform.position.y <= p.y && p.y < s.transform.position.y + 256);

        /// <summary>The key of the chunk the player stands in.</summary>
        private static string PlayerChunk()
        {
            var p = Camera.main.transform.position;
            return WorldController.Current.Chunks.Values.Single(c => c != null && c.Key.Y == 0 && c.LocalPositionToWorldPosition(Vector3.zero) is var o
                && o.x <= p.x && p.x < o.x + Chunk.ChunkSizeX && o.z <= p.z && p.z < o.z + Chunk.ChunkSizeZ).Key.Key;
        }

        // Job 1: open the map, scroll, centre, switch view mode, close.
        [Fact]
        public void MapShowsTheGridAroundThePlayerScrollsAndCloses()
        {
            var play = Start("Atlas").Run("press buttonMap", "frames 1");
            Assert.True(Map.gameObject.activeInHierarchy);
            Assert.Equal(GameController.GameModes.MenuOpen, GameController.Current.GameMode);
            Assert.Equal(new Vector2(640, 360), (Vector2)Map.PlayerPosition.transform.position);
            Assert.Equal(PlayerChunk(), SegmentAt(Map.PlayerPosition.transform.position).name);
            Assert.Equal(Map.Map.SelectMany(c => c).Any(s => VillageController.ShouldBuildVillage(new ChunkKey(s.name))), Map.VillageSegment.gameObject.activeSelf);

            var target = SegmentAt(new Vector3(640 + 512, 360 + 256));
            var moved = target.transform.position;
            play.Run("drag panelContent " + target.name, "frames 1");
            Assert.Equal(new Vector2(640, 360) + (Vector2)moved, (Vector2)Map.PlayerPosition.transform.position);
            Assert.Equal(PlayerChunk(), SegmentAt(Map.PlayerPosition.transform.position).name);
            Assert.True(Map.PlayerBorderMarker.gameObject.activeSelf);

            play.Run("press buttonCenter", "frames 1");
            Assert.Equal(new Vector2(640, 360), (Vector2)Map.PlayerPosition.transform.position);
            Assert.Equal(PlayerChunk(), SegmentAt(Map.PlayerPosition.transform.position).name);
            Assert.False(Map.PlayerBorderMarker.gameObject.activeSelf);

            play.Run("press buttonMapModeGround");
            Assert.Equal(PanelMap.MapModes.Ground, Map.MapMode);
            Assert.False(Map.buttonMapModeGround.gameObject.activeSelf);
            Assert.True(Map.buttonMapModeTerrain.gameObject.activeSelf);
            Assert.Equal(PlayerChunk(), SegmentAt(Map.PlayerPosition.transform.position).name);

            play.Run("press panelMap/buttonClose");
            Assert.False(Map.gameObject.activeInHierarchy);
            Assert.Equal(GameController.GameModes.InGame, GameController.Current.GameMode);
            Assert.Empty(Engine.Errors);
        }

        private static int Paper => Inventory.Current.GetItemAmount(InventoryItemTypes.Item, "Map Paper");

        // Job 2: in write mode a press on the player's segment spends one Map Paper and maps the chunk, kept across a restart.
        [Fact]
        public void WritingASegmentSpendsMapPaperAndIsKeptAcrossARestart()
        {
            var play = Start("Paper");
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Map Paper", 2);
            string chunk = PlayerChunk();
            play.Run("press buttonMap", "press buttonSetWriteModeOn");
            Assert.Equal("2", Map.textMapPaperAmount.text);
            Assert.Same(Map.UnknownMapSegment.sprite, SegmentAt(Map.PlayerPosition.transform.position).sprite);

            play.Run("press panelMapSegments/" + chunk);
            Assert.Equal(1, Paper);
            Assert.Equal("1", Map.textMapPaperAmount.text);
            var sprite = SegmentAt(Map.PlayerPosition.transform.position).sprite;
            Assert.NotSame(Map.UnknownMapSegment.sprite, sprite);
            Assert.Equal(256, sprite.texture.width);
            Assert.Empty(Engine.Errors);

            Start("Paper", play.DataPath).Run("press buttonMap");
            Assert.NotSame(Map.UnknownMapSegment.sprite, Map.Map.SelectMany(c => c).Single(s => s.name == chunk).sprite);
        }

        private static string Markers => System.IO.File.ReadAllText(System.IO.Path.Combine(NewWorldManager.WorldDataPath, "mapmarkers.dat"));

        /// <summary>Places a map marker on the ground of the player's chunk, as a press of buttonPlaceBlock does, and aims at it.</summary>
        private static MapMarker PlaceMarker(Play play, int x)
        {
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Map Marker", 1);
            var chunk = WorldController.Current.Chunks[PlayerChunk()];
            int y = Chunk.ChunkSizeY - 1;
            while (chunk.GetBlockAt(x, y, 8).BlockType == BlockTypes.Empty) y--;
            chunk.AddActivatableObjectAt(ItemsController.Current.GetItem("Map Marker"), new Vector3(x, y + 1, 8));
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Map Marker", -1);
            var marker = Object.FindObjectsOfType<MapMarker>().Single(m => m.PositionInChunk == new Vector3(x, y + 1, 8));
            Aim(play, marker);
            return marker;
        }

        private static void Aim(Play play, MapMarker marker)
        {
            CameraController.Current.SetIsFlying(true);
            Camera.main.transform.position = marker.transform.position + Vector3.up * 3;
            Camera.main.transform.localEulerAngles = new Vector3(89.9f, 0, 0);
            play.Run("frames 2");
        }

        // Job 3: a placed marker is in the file and on the map; OK recolours it; a reload shows its colour; recall removes it.
        [Fact]
        public void MapMarkerIsShownRecolouredReloadedAndRecalled()
        {
            var play = Start("Marks");
            var marker = PlaceMarker(play, 8);
            Assert.Single(MapMarker.GetMapMarkerPositionsInWorldSpace());
            play.Run("press buttonMap");
            Assert.Equal(new Color(1, 0, 1, 1), Assert.Single(Map.MapMarkerPositions).color);
            play.Run("press panelMap/buttonClose", "frames 2", "press buttonUseItem");
            Assert.True(LevelCanvasController.Current.panelColorPicker.gameObject.activeInHierarchy);
            play.Run("slide sliderRed 255", "slide sliderGreen 0", "slide sliderBlue 0", "press buttonOK");
            Assert.False(LevelCanvasController.Current.panelColorPicker.gameObject.activeInHierarchy);
            Assert.Equal(Color.red, marker.Color);
            Assert.EndsWith(";1:0:0:1", Markers.Trim());

            play.Run("press buttonMenu", "press buttonSaveAndExit");
            play.Game.FramesUntil(() => Engine.ActiveScene == PixCraft.Host.Scenes.WorldManager);
            play = Start("Marks", play.DataPath);
            marker = Object.FindObjectsOfType<MapMarker>().Single();
            Assert.Equal(Color.red, marker.Color);
            Aim(play, marker);
            play.Run("press buttonRecallItem");
            Assert.Equal("", Markers.Trim());
            Assert.Equal(1, Inventory.Current.GetItemAmount(InventoryItemTypes.Item, "Map Marker"));
            Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors.Select(e => (e.InnerException ?? e).ToString())));
        }

        // Job 2 rules: a mapped segment, a chunk not loaded, or no Map Paper left leave the paper and the map as they were.
        [Fact]
        public void OnlyAnUnmappedLoadedSegmentWithPaperLeftIsWritten()
        {
            var play = Start("Rules");
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Map Paper", 2);
            string chunk = PlayerChunk();
            play.Run("press buttonMap", "press buttonSetWriteModeOn", "press panelMapSegments/" + chunk, "press panelMapSegments/" + chunk);
            Assert.Equal(1, Paper);
            var unloaded = Map.Map.SelectMany(c => c).First(s => !WorldController.Current.Chunks.TryGetValue(s.name, out var c) || c == null);
            play.Run("press panelMapSegments/" + unloaded.name);
            Assert.Equal(1, Paper);
            Assert.Same(Map.UnknownMapSegment.sprite, unloaded.sprite);

            var key = new ChunkKey(chunk);
            play.Run($"press panelMapSegments/{key.X + 1}:0:{key.Z}", $"press panelMapSegments/{key.X - 1}:0:{key.Z}");
            Assert.Equal(0, Paper);
            Assert.Equal("0", Map.textMapPaperAmount.text);
            Assert.NotSame(Map.UnknownMapSegment.sprite, Map.Map.SelectMany(c => c).Single(s => s.name == $"{key.X + 1}:0:{key.Z}").sprite);
            Assert.Same(Map.UnknownMapSegment.sprite, Map.Map.SelectMany(c => c).Single(s => s.name == $"{key.X - 1}:0:{key.Z}").sprite);
            Assert.Empty(Engine.Errors);
        }

        // Job 3 rules: two markers keep their own colours; Cancel in the colour picker keeps the old colour.
        [Fact]
        public void TwoMarkersKeepTheirColoursAndCancelKeepsTheOldOne()
        {
            var play = Start("Pair");
            var first = PlaceMarker(play, 4);
            var second = PlaceMarker(play, 12);
            string before = Markers;
            play.Run("press buttonUseItem", "slide sliderRed 0", "press buttonCancel");
            Assert.False(LevelCanvasController.Current.panelColorPicker.gameObject.activeInHierarchy);
            Assert.Equal(new Color(1, 0, 1, 1), second.Color);
            Assert.Equal(before, Markers);

            play.Run("press buttonUseItem", "slide sliderRed 0", "slide sliderGreen 255", "slide sliderBlue 0", "press buttonOK", "press buttonMap");
            Assert.Equal(Color.green, second.Color);
            Assert.Equal(new Color(1, 0, 1, 1), first.Color);
            Assert.Equal(new[] { Color.green, new Color(1, 0, 1, 1) }, MapMarker.GetMapMarkerPositionsInWorldSpace().Values.OrderBy(c => c.r));
            Assert.Equal(2, Map.MapMarkerPositions.Count);
            Assert.Empty(Engine.Errors);
        }
    }
}
