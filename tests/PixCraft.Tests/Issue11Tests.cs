using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Items.Doors;
using JalleNor.PixCraft.World;
using PixCraft.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace PixCraft.Tests
{
    /// <summary>Issue 11: item jobs (door, treasure chest, on/off animation item, dynamite, map paper, recall).</summary>
    public class Issue11Tests
    {
        readonly ITestOutputHelper _out;
        public Issue11Tests(ITestOutputHelper o) { _out = o; }

        static Play Start(string world, Play play = null)
        {
            play = (play ?? new Play(world)).Run("world " + world, "wait");
            for (int i = 0; i < 20 && play.Game.FramesUntil(() => GameObject.Find("panelText") != null, 20); i++) play.Run("press buttonNext");
            return play;
        }

        /// <summary>Hovers over the ground near (x, z), looking straight down; the ground point.</summary>
        static Vector3 Aim(float x, float z)
        {
            Physics.Raycast(new Ray(new Vector3(x + 0.5f, 200, z + 0.5f), Vector3.down), out var hit, 400, 1 << MainScene.ChunkCameraLayer);
            CameraController.Current.SetIsFlying(true);
            Camera.main.transform.position = hit.point + Vector3.up * 2.5f;
            Camera.main.transform.localEulerAngles = new Vector3(90, 0, 0);
            return hit.point;
        }

        /// <summary>Gives one item, chooses it and places it where the player aims; the targeted item.</summary>
        static T Place<T>(Play play, string name) where T : Component
        {
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, name, 1);
            WorldController.Current.SetCurrentItemToBuildWith(ItemsController.Current.Items.FindIndex(i => i.Name == name));
            play.Run("press buttonPlaceBlock", "frames 2");
            return WorldController.Current.CurrentlyTargetedItem?.GetComponent<T>();
        }

        static int Amount(string name) => Inventory.Current.GetItemAmount(InventoryItemTypes.Item, name);
        static string Label(string button) => Game.Find<Button>(button).GetComponentInChildren<Text>().text;

        // Job 1: door opens and closes, turns, and the turn is saved with the chunk.
        [Fact]
        public void DoorOpensClosesAndKeepsItsTurn()
        {
            var play = Start("Doors");
            Aim(8, 8);
            var door = Place<StandardDoor>(play, "Door");
            Assert.Equal(0, Amount("Door"));
            Assert.Equal("Open", Label("buttonUseItem"));
            play.Run("press buttonUseItem", "frames 5");
            Assert.True(door.IsOpen && door.Animator.GetBool("Open") && !door.Animator.GetBool("Close"));
            Assert.Equal("Close", Label("buttonUseItem"));
            play.Run("press buttonUseItem", "frames 5");
            Assert.True(!door.IsOpen && !door.Animator.GetBool("Open") && door.Animator.GetBool("Close"));
            play.Run("press buttonUseItemSecondary", "frames 2");
            Assert.Equal(90, door.transform.localRotation.eulerAngles.y, 1);

            Assert.Empty(Engine.Errors);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            play.Run("press buttonMenu", "press buttonSaveAndExit");
            play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);
            _out.WriteLine($"exit {sw.Elapsed} {Engine.FrameCount}");
            Start("Doors", play);
            _out.WriteLine($"reload {sw.Elapsed}");
            var loaded = Object.FindObjectsOfType<StandardDoor>().Single();
            Assert.Equal(90, loaded.transform.localRotation.eulerAngles.y, 1);
        }
    }
}
