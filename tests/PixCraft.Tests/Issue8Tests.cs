using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using PixCraft.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PixCraft.Tests
{
    /// <summary>Issue 8: the player and UI jobs, played through the host with typed input.</summary>
    public class Issue8Tests
    {
        private static Play Start(string world)
        {
            var play = new Play(world).Run("world " + world, "wait");
            for (int i = 0; i < 9 && Shown("panelText"); i++) play.Run("press buttonNext");
            return play;
        }

        private static bool Shown(string name) => Engine.Objects.Any(g => g.name == name && g.activeInHierarchy);

        // Job 1: move and look.
        [Fact]
        public void WalkingAndTouchDragMoveAndTurnTheCameraAndCompass()
        {
            var play = Start("Walk");
            var camera = Camera.main.transform;
            var start = camera.position;
            play.Run("hold Vertical 20 1");
            Assert.True(camera.position.z > start.z + 2);
            float y = camera.position.y;
            play.Run("hold FlyUp 20");
            Assert.True(CameraController.Current.IsFlying && camera.position.y > y + 2);
            play.Run("touch 1000 360 40 0 5");
            Assert.InRange(camera.eulerAngles.y, 10, 90);
            Assert.Equal(camera.eulerAngles.y, LevelCanvasController.Current.panelCompass.imageCompass.transform.eulerAngles.z, 1);
            Assert.Empty(Engine.Errors);
        }

        // Job 2: toolbar and tool bag.
        [Fact]
        public void ItemDraggedFromTheBagOntoTheToolbarIsBuiltWithWhenPressed()
        {
            var play = Start("Bag").Run("press buttonToolBag");
            Assert.Equal(GameController.GameModes.MenuOpen, GameController.Current.GameMode);
            var first = ToolBagController.Current.Slots[0].CurrentItem;
            Assert.NotNull(first);
            play.Run("drag panelItemsContainer/ToolbarSlot(Clone) slot3", "press panelToolBag/buttonClose", "press slot3");
            Assert.Same(first, ToolbarController.Current.Slots[3].CurrentItem);
            Assert.Equal(first.Name, LevelCanvasController.Current.textCurrentItemName.text);
            Assert.Empty(Engine.Errors);
        }

        // Job 3: options.
        [Fact]
        public void OptionsChangeGraphicsSoundLightingAndParticipation()
        {
            var play = Start("Options").Run("press buttonMenu", "press buttonLow", "press buttonSFXOff", "press buttonBGMOff", "press buttonDisableLighting", "press buttonParticipationModeSpectator");
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.Equal(0, PlayerPrefs.GetInt("AudioSFXOn", 1));
            Assert.Equal(0, PlayerPrefs.GetInt("AudioBGMOn", 1));
            Assert.False(WorldController.Current.LightingEnabled);
            play.Run("press buttonResume");
            Assert.False(Shown("panelToolbar"));
            Assert.Empty(Engine.Errors);
        }

        // Job 4: menus and dialogs.
        [Fact]
        public void MenuOpensAndTextDialogPagesThroughItsLines()
        {
            var lines = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Resources/Scripts/Welcome.txt"));
            var play = new Play("Menus").Run("world Menus", "wait");
            var text = LevelCanvasController.Current.panelText.textText;
            Assert.Equal(lines[0], text.text);
            play.Run("press buttonNext");
            Assert.Equal(lines[1], text.text);
            play.Run("press buttonNext", "press buttonNext", "press buttonNext", "press buttonMenu");
            Assert.True(Shown("panelMenu") && !Shown("panelText") && Shown("panelAboutPixCraft"));
            play.Run("press buttonSaveGame");
            Assert.True(Shown("panelSavingGame"));
            play.Game.FramesUntil(() => !Shown("panelSavingGame"), 400);
            play.Run("press buttonResume");
            Assert.False(Shown("panelMenu") || Shown("panelSavingGame"));
            Assert.Equal(GameController.GameModes.InGame, GameController.Current.GameMode);
            Assert.Empty(Engine.Errors);
        }

        // Job 5: languages.
        [Fact]
        public void ChangingTheLanguageRefreshesTheToolbar()
        {
            var play = Start("Lang").Run("press buttonMenu", "press buttonChineseSimplified");
            Assert.Equal(SystemLanguage.ChineseSimplified, LocalizationController.Current.GetGameLanguage());
            Assert.Equal(LocalizationController.Current.GetValue("text.Empty"), ToolbarController.Current.Slots[7].textName.text);
            Assert.NotEqual("text.Empty", ToolbarController.Current.Slots[7].textName.text);
            play.Run("press buttonEnglish");
            Assert.Equal("Empty", ToolbarController.Current.Slots[7].textName.text);
        }

        // Rule of job 5: a key with no text in any language is shown as the key itself.
        [Fact]
        public void MissingLanguageKeyGivesTheKey()
        {
            Start("Keys");
            Assert.Equal("text.NoSuchKey", LocalizationController.Current.GetValue("text.NoSuchKey"));
        }

        // Job 6: contact us.
        [Fact]
        public void ContactUsPostsTheMessageToTheContactServer()
        {
            var received = new List<string>();
            System.Environment.SetEnvironmentVariable("PIXCRAFT_CONTACT_URL", "http://localhost:53977/pixcraftnotification/sendnotification");
            using var server = PixCraft.Stubs.ContactServer.Start("http://localhost:53977/", m => { lock (received) received.Add(m); });
            var play = Start("Contact").Run("press buttonMenu", "press buttonSubmit");
            Assert.True(Shown("panelContactPleaseEnterText"));
            play.Run("type inputText Hello there", "press buttonSubmit");
            play.Game.FramesUntil(() => Shown("panelContactUsThankYou"), 200);
            Assert.True(Shown("panelContactUsThankYou"));
            Assert.Contains("Hello there", received.Single());
            Assert.Contains("Build Target: 'Standard'", received.Single());
            System.Environment.SetEnvironmentVariable("PIXCRAFT_CONTACT_URL", null);
        }

        // Job 7: screenshot, screen mode and resolution.
        [Fact]
        public void EscapeSavesNumberedScreenshotsAndPOChangeTheScreen()
        {
            var play = Start("Shots").Run("key Escape", "key Escape");
            var folder = Path.Combine(NewWorldManager.WorldDataPath, "screenshots");
            Assert.True(File.Exists(Path.Combine(folder, "screenshot1.png")) && File.Exists(Path.Combine(folder, "screenshot2.png")));
            bool full = Screen.fullScreen;
            play.Run("key P");
            Assert.NotEqual(full, Screen.fullScreen);
            play.Run("key O");
            Assert.Equal(1024, Screen.width);
        }

        // Job 8: back to the main menu and a second world.
        [Fact]
        public void ReturningToTheMainMenuLetsASecondWorldStartClean()
        {
            var play = Start("One").Run("press buttonMenu", "press buttonExitWithoutSaving");
            Assert.True(play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.LoadMainMenu, 400));
            play.Run("frames 1");
            Assert.Equal(Scenes.WorldManager, Engine.ActiveScene);
            Assert.True(GameController.Current == null && WorldController.Current == null);
            play.Run("world Two", "wait");
            Assert.Equal("Two", NewWorldManager.CurrentWorldName);
            Assert.True(WorldController.Current.Chunks.Values.All(c => c == null || c.IsGenerated));
            Assert.Empty(Engine.Errors);
        }

        // Job 9: analytics and ads.
        [Fact]
        public void PlayTimeEventReachesAnalyticsAndNoAdShows()
        {
            UnityEngine.Analytics.Analytics.Events.Clear();
            var play = Start("Stats").Run("press buttonMenu", "press buttonExitWithoutSaving");
            play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager, 400);
            Assert.Contains(UnityEngine.Analytics.Analytics.Events, e => e.name == "PixCraft.PlayTime");
            Assert.True(UnityEngine.Advertisements.Advertisement.isInitialized);
            Assert.False(UnityEngine.Advertisements.Advertisement.isShowing);
        }
    }
}
