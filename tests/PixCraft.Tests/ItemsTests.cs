/*
 * Checks the placeable items through the game's typed commands: doors, treasure chests, on/off
 * lamps, dynamite, map paper and recall. Start loads a named world with seed 12345 and dismisses
 * any opening text panel. Place flies the camera over a block column, aims straight down, grants
 * one item, selects it and presses the place button, then returns the requested component of
 * whatever the world targets. The static readers (amounts, use-button label, message text, placed
 * items) query the live controllers, so each reflects the state after the preceding commands.
 * Tests that reload pass their existing Play back into Start, which saves and exits first.
 */
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Items.Destruction;
using JalleNor.PixCraft.Items.Doors;
using JalleNor.PixCraft.Items.StandardItems;
using JalleNor.PixCraft.Items.TreasureChests;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using PixCraft.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PixCraft.Tests
{
    /// <summary>The item jobs.</summary>
    public class ItemsTests
    {
        /// <summary>
        /// Given an existing play, it reloads that world into the same Play instead of creating a
        /// new one. Each loop pass waits up to 20 frames for panelText and presses buttonNext when
        /// it appears; the loop ends on the first wait with no panel, or after 20 presses.
        /// </summary>
        static Play Start(string world, Play play = null)
        {
            // Saving and exiting, then waiting for the world manager scene, is what lets the
            // reload read what was just saved.
            if (play != null) play.Run("press buttonMenu", "press buttonSaveAndExit").Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);
            play = (play ?? new Play(world, seed: 12345)).Run("world " + world, "wait");
            for (int i = 0; i < 20 && play.Game.FramesUntil(() => GameObject.Find("panelText") != null, 20); i++) play.Run("press buttonNext");
            return play;
        }

        const string Chest = "Treasure Chest - Common";
        static WorldController W => WorldController.Current;
        /// <summary>
        /// Casts a ray down from height 200 through the centre of column (x, z), hitting only the
        /// chunk camera layer within 400 units. For example, Ground(8, 8) casts from (8.5, 200,
        /// 8.5). Returns NaN on a miss, so any comparison against a missing column is false.
        /// </summary>
        static float Ground(float x, float z) =>
            Physics.Raycast(new Ray(new Vector3(x + .5f, 200, z + .5f), Vector3.down), out var h, 400, 1 << MainScene.ChunkCameraLayer) ? h.point.y : float.NaN;

        // Aims down at (x, z); gets, chooses and places one item.
        static T Place<T>(Play play, string name, float x = 8, float z = 8) where T : Component
        {
            CameraController.Current.SetIsFlying(true);
            // The camera sits 2.5 above the ground at the column centre and, pitched 90 degrees,
            // looks straight down, so the place button targets the top of that column.
            Camera.main.transform.position = new Vector3(x + .5f, Ground(x, z) + 2.5f, z + .5f);
            Camera.main.transform.localEulerAngles = new Vector3(90, 0, 0);
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, name, 1);
            // The index is the item's position in the controller list; FindIndex gives -1 when no
            // item has that name.
            W.SetCurrentItemToBuildWith(ItemsController.Current.Items.FindIndex(i => i.Name == name));
            // One frame lets the aim settle before the press, and two more let the placed item
            // become the targeted one.
            play.Run("frames 1", "press buttonPlaceBlock", "frames 2");
            // Null when nothing is targeted or the target has no T.
            return W.CurrentlyTargetedItem?.GetComponent<T>();
        }

        static int Amount(string name) => Inventory.Current.GetItemAmount(InventoryItemTypes.Item, name);
        /// <summary>
        /// Sums the bag count of every known item, so 0 means the bag holds no items at all.
        /// </summary>
        static int AllItems => ItemsController.Current.Items.Sum(i => Amount(i.Name));
        static string Use => Game.Find<Button>("buttonUseItem").GetComponentInChildren<Text>().text;
        static string Msg => Game.Find<Text>("panelText/textText").text;
        /// <summary>
        /// True when each loaded chunk entry is null or holds zero placed items.
        /// </summary>
        static bool NoItemsPlaced => W.Chunks.Values.All(c => c?.PlacedItems.Count is null or 0);

        // The door opens, closes and turns; the turn outlasts a reload.
        [Fact]
        public void DoorOpensClosesTurns()
        {
            var play = Start("Doors");
            var door = Place<StandardDoor>(play, "Door");
            // Placing used up the only door, and the use button now offers Open.
            Assert.True(Amount("Door") == 0 && Use == "Open");
            play.Run("press buttonUseItem", "frames 5");
            Assert.True(door.IsOpen && door.Animator.GetBool("Open") && Use == "Close");
            play.Run("press buttonUseItem", "frames 5");
            Assert.True(!door.IsOpen && door.Animator.GetBool("Close") && Use == "Open");
            play.Run("press buttonUseItemSecondary", "frames 2");
            // The secondary use turns the door to a yaw of 90 degrees, compared to one decimal
            // place.
            Assert.Equal(90, door.transform.eulerAngles.y, 1);
            for (int i = 0; i < 2; i++) // and a save of the loaded door, not turned again
            {
                // Each pass saves the door as the previous pass loaded it, so a second pass
                // catches a turn applied again on load.
                Start("Doors", play);
                Assert.Equal(90, Object.FindObjectsOfType<StandardDoor>().Single().transform.eulerAngles.y, 1);
            }
        }

        // Rule of doors: a door pressed mid-script keeps state and animation in step.
        [Fact]
        public void DoorPressedDuringItsScript()
        {
            var play = Start("Doors2");
            var door = Place<StandardDoor>(play, "Door");
            play.Run("press buttonUseItem");
            // The door is used again through the world controller while the first use is still
            // running; five frames later it must still be open with the Open flag set.
            W.UseCurrentlyTargetedItem(false);
            play.Run("frames 5");
            Assert.True(door.IsOpen && door.Animator.GetBool("Open"));
        }

        // The chest opens, gives an item after the message, closes, logs.
        [Fact]
        public void ChestGivesItemAfterMsg()
        {
            var play = Start("Chests");
            var chest = Place<TreasureChest>(play, Chest);
            play.Run("press buttonUseItem", "frames 5");
            // The message already names the gift, but AllItems is still 0, so the item is added
            // only after the message is dismissed.
            Assert.True(chest.Animator.GetBool("Open") && Msg.StartsWith("You have received 1 x") && AllItems == 0);
            play.Run("press buttonNext", "frames 5");
            // Exactly one item now has amount 1, and its rarity is at most Uncommon.
            Assert.True(ItemsController.Current.Items.Single(i => Amount(i.Name) == 1).RarityType <= ItemRarityTypes.Uncommon);
            Assert.True(chest.Animator.GetBool("Close") && Engine.Errors.Count == 0);
            // The open writes exactly one line to the chest log in the world data folder.
            Assert.Single(File.ReadAllLines(Path.Combine(NewWorldManager.WorldDataPath, "treasurechestopenlog.txt")));
        }

        // Rule of chests: a chest opened twice in 24 h gives nothing and says so.
        [Fact]
        public void ChestOpenedTwice()
        {
            var play = Start("Chests2");
            Place<TreasureChest>(play, Chest);
            // Opens, dismisses, then opens the same chest again within one play; only one item was
            // given, so AllItems stays 1.
            play.Run("press buttonUseItem", "frames 5", "press buttonNext", "frames 5", "press buttonUseItem", "frames 5");
            Assert.Contains("nothing in here", Msg);
            play.Run("press buttonNext", "frames 5");
            Assert.Equal(1, AllItems);
        }

        // The on/off item toggles; its button text follows.
        [Fact]
        public void OnOffItemToggles()
        {
            var play = Start("Lamps");
            var lamp = Place<AnimationOnOff>(play, "Lamp");
            play.Run("press buttonUseItem", "frames 3");
            Assert.True(lamp.Animator.GetBool("On") && Use == "Turn Off");
            play.Run("press buttonUseItem", "frames 3");
            Assert.True(!lamp.Animator.GetBool("On") && Use == "Turn On");
        }

        // Dynamite and the chunk-edge rule: clears both chunks, sets off the other, is gone.
        [Fact]
        public void DynamiteAtChunkEdge()
        {
            var play = Start("Blasts");
            int z = -99;
            // Each frame, for up to 400 frames, searches z from -8 to 23 for a column where the
            // ground at x -1 is at least as high as at x 0, and the ground at x 2 is within 2 of x
            // 0; -99 means no match yet. Because NaN compares false, unloaded columns are skipped.
            // For example, heights 10, 10 and 11 at x -1, 0 and 2 qualify.
            play.Game.FramesUntil(() => (z = Enumerable.Range(-8, 32).FirstOrDefault(i => Ground(-1, i) >= Ground(0, i) && Mathf.Abs(Ground(2, i) - Ground(0, i)) < 2, -99)) > -99, 400);
            var other = Place<Dynomite>(play, "Dynamite", 2, z);
            // Placed last, this dynamite stays aimed at, so buttonUseItem sets this one off and
            // not the one at x 2.
            var dynamite = Place<Dynomite>(play, "Dynamite", 0, z);
            var (chunk, p) = (W.GetChunkSafe(dynamite.ParentChunkKey), dynamite.PositionInChunk);
            W.GetSurroundingChunks(chunk, out var left, out _, out _, out _);
            // Column 0 of the chunk borders column 15 of its left neighbour; Gone tests the block
            // one below the dynamite at the same in-chunk z.
            bool Gone(Chunk c, int x) => c.GetBlockAt(x, (int)p.y - 1, (int)p.z).IsBlockEmpty;
            Assert.False(Gone(chunk, 0) || Gone(left, 15));
            play.Run("press buttonUseItem", "frames 220");
            // The dynamite checks use Unity's destroyed-object test; both dynamites must be gone
            // and no chunk may keep a placed item.
            Assert.True(Gone(chunk, 0) && Gone(left, 15) && !dynamite && !other && NoItemsPlaced && Engine.Errors.Count == 0);
        }

        // Map paper is placed, used, recalled; the map counts it.
        [Fact]
        public void MapPaperLikeAnyItem()
        {
            var play = Start("Papers");
            var paper = Place<StandardItem>(play, "Map Paper");
            Assert.True(Amount("Map Paper") == 0 && Use == "Map Paper");
            play.Run("press buttonUseItem", "press buttonRecallItem", "frames 2");
            // After use and recall, the item counted under the map panel's paper name is back at 1
            // and the placed paper is destroyed.
            Assert.True(Amount(LevelCanvasController.Current.panelMap.MapPaperItemName) == 1 && !paper);
        }

        // A recalled item is back in the bag, gone from world and save.
        [Fact]
        public void RecallLeavesWorldAndSave()
        {
            var play = Start("Recalls");
            var lamp = Place<AnimationOnOff>(play, "Lamp");
            // The save before the recall puts the lamp into saved data, so the reload below shows
            // that the recall removed it from the save as well as from the world.
            play.Run("press buttonMenu", "press buttonSaveGame", "frames 20", "press buttonResume", "frames 2", "press buttonRecallItem", "frames 2");
            Assert.True(Amount("Lamp") == 1 && !lamp && NoItemsPlaced);
            Start("Recalls", play);
            Assert.True(Object.FindObjectsOfType<AnimationOnOff>().Length == 0 && Amount("Lamp") == 1);
        }
    }
}
