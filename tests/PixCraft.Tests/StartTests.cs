/*
 * Starts worlds by name through Play and checks that terrain generates under the player, that the
 * world is listed, and that a saved world is reopened by name with its own index and seed.
 */
using System.Linq;
using JalleNor.PixCraft.World;
using PixCraft.Host;
using UnityEngine;
using Xunit;

namespace PixCraft.Tests
{
    /// <summary>Job: create or continue a world; the terrain around the player is generated.</summary>
    public class StartTests
    {
        [Fact]
        public void NewWorldLoadsGroundAroundThePlayer()
        {
            // Four Next presses close the welcome dialog; 200 frames give the chunks time to
            // generate.
            var play = new Play("Meadows").Run("world Meadows", "wait", "press buttonNext", "press buttonNext", "press buttonNext", "press buttonNext", "frames 200");

            Assert.True(play.Game.IsWorldLoaded, play.Log.ToString() + play.Game.Show());
            Assert.True(WorldController.Current.Chunks.Values.Count(c => c != null && c.IsGenerated) >= 4);
            Assert.True(Play.GroundBelowPlayer(out RaycastHit ground));
            // The camera sits between 0 and 3 units above the ground hit below it.
            Assert.InRange(Camera.main.transform.position.y - ground.point.y, 0f, 3f);
            Assert.Contains(NewWorldManager.GetWorldNames(), w => w.Name == "Meadows");
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void SecondWorldGetsItsOwnFolderAndSavedWorldContinuesByName()
        {
            var play = new Play("First").Run("world First", "wait");
            // The first world's seed and index are kept to compare after reopening it.
            int seed = WorldController.RandomSeed, first = NewWorldManager.CurrentWorldIndex;
            play.Run("press buttonMenu", "press buttonSaveAndExit");
            play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);

            play.Run("world Second", "wait");
            Assert.Equal("Second", NewWorldManager.CurrentWorldName);
            Assert.NotEqual(first, NewWorldManager.CurrentWorldIndex);
            play.Run("press buttonMenu", "press buttonExitWithoutSaving");
            play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);

            // Lowercase "first" reopens "First", so the lookup by name ignores case.
            play.Run("world first", "wait");
            Assert.Equal(first, NewWorldManager.CurrentWorldIndex);
            Assert.Equal(seed, WorldController.RandomSeed);
        }
    }
}
