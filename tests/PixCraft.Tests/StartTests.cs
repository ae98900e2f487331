using System.Linq;
using JalleNor.PixCraft.World;
using PixCraft.Host;
using UnityEngine;
using Xunit;

namespace PixCraft.Tests
{
    /// <summary>Job: create or continue a world; the terrain around the player is generated (issue "The start").</summary>
    public class StartTests
    {
        [Fact]
        public void NewWorldLoadsGroundAroundThePlayer()
        {
            var play = new Play("Meadows").Run("world Meadows", "wait");

            Assert.True(play.Game.IsWorldLoaded);
            Assert.True(WorldController.Current.Chunks.Values.Count(c => c != null && c.IsGenerated) >= 4);
            Assert.True(Play.GroundBelowPlayer(out _));
            Assert.Contains(NewWorldManager.GetWorldNames(), w => w.Name == "Meadows");
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void SecondWorldGetsItsOwnFolderAndSavedWorldContinuesByName()
        {
            var play = new Play("First").Run("world First", "wait");
            int seed = WorldController.RandomSeed;
            play.Run("press buttonMenu", "press buttonSaveAndExit");
            play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);

            play.Run("world Second", "wait");
            Assert.Equal(2, NewWorldManager.GetWorldNames().Count);
            Assert.Equal("Second", NewWorldManager.CurrentWorldName);
            play.Run("press buttonMenu", "press buttonExitWithoutSaving");
            play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);

            play.Run("world first", "wait");
            Assert.Equal(1, NewWorldManager.CurrentWorldIndex);
            Assert.Equal(seed, WorldController.RandomSeed);
        }
    }
}
