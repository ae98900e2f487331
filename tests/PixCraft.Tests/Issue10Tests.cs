using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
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
    }
}
