/*
 * Drives player movement, flight, toolbar and tool bag, options, menus, languages, the contact
 * form, screenshots, scene changes and analytics through the host, using typed commands such as
 * press, hold, drag, touch, look and key. Start loads a world in a fresh data folder, and Close
 * then presses buttonNext while panelText is active. Exit leaves without saving and waits for the
 * world manager scene. On is true only when an engine object of that name is active in the
 * hierarchy, so UI state is checked by visibility. Bar and Bag read the toolbar and tool bag slot
 * lists live.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Mining;
using PixCraft.Host;
using UnityEngine;
using Xunit;
using Analytics = UnityEngine.Analytics.Analytics;

namespace PixCraft.Tests
{
    /// <summary>Player and UI jobs, through the host with typed input.</summary>
    public class PlayerAndUITests
    {
        static LevelCanvasController UI => LevelCanvasController.Current;
        static List<ToolbarSlot> Bar => ToolbarController.Current.Slots;
        static List<ToolbarSlot> Bag => ToolBagController.Current.Slots;
        static bool On(string name) => Engine.Objects.Any(g => g.name == name && g.activeInHierarchy);

        static Play Start(string world) => Close(new Play(world).Run("world " + world, "wait"));
        /// <summary>
        /// Stops as soon as the panel is gone, or after 9 presses.
        /// </summary>
        static Play Close(Play p) { for (int i = 0; i < 9 && On("panelText"); i++) p.Run("press buttonNext"); return p; }
        /// <summary>
        /// Waits at most 400 frames for the world manager scene; the outcome of that wait is not
        /// checked.
        /// </summary>
        static Play Exit(Play p) { p.Run("press buttonMenu", "press buttonExitWithoutSaving").Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager, 400); return p; }

        // Move and look.
        [Fact]
        public void MoveAndLook()
        {
            var p = Start("Walk");
            var cam = Camera.main.transform;
            var at = cam.position;
            p.Run("hold Vertical 20 1");
            // Holding forward moves the camera more than 2 along z, and the sound controller has
            // picked up a current biome.
            Assert.True(cam.position.z > at.z + 2 && PlayerScopeSoundController.Current.CurrentBiome);
            at = cam.position;
            p.Run("hold FlyUp 20", "touch 1000 360 40 0 5");
            Assert.True(CameraController.Current.IsFlying && cam.position.y > at.y + 2);
            // After flying up, the touch drag leaves a yaw between 10 and 90, and the compass
            // image's z rotation matches it to one decimal.
            Assert.InRange(cam.eulerAngles.y, 10, 90);
            Assert.Equal(cam.eulerAngles.y, UI.panelCompass.imageCompass.transform.eulerAngles.z, 1);
            at = cam.position;
            p.Run("hold Vertical 1.5 1", "frames 10");
            // While flying, this short forward hold and ten frames leave the position exactly
            // unchanged.
            Assert.Equal(at, cam.position);
            float yaw = cam.eulerAngles.y;
            p.Run("look 0 30");
            Assert.Equal(yaw + 30, cam.eulerAngles.y, 1);
            // The look command adds 30 to the yaw, and afterwards no touch holds camera rotation.
            Assert.Equal(TouchInputController.EmptyCameraRotateTouchId, TouchInputController.Current.CameraRotateTouchId);
        }

        // The flying controls follow flight; Stop flying ends it.
        [Fact]
        public void StopFlyingEndsFlight()
        {
            var p = Start("Fly").Run("hold FlyUp 20");
            Assert.True(On("buttonStopFlying") && On("buttonFlyStraight") && !On("buttonJump"));
            p.Run("look 10", "hold FlyUp 5 FlyStraight");
            // While flying straight with a view turned, the button swaps to Fly Free.
            Assert.True(On("buttonFlyFree") && !On("buttonFlyStraight"));
            p.Run("press buttonFlyFree");
            float y = Camera.main.transform.position.y;
            p.Run("hold FlyStraight 10 Vertical 1");
            Assert.True(On("buttonFlyStraight") && !On("buttonFlyFree"));
            // After Fly Free, holding Fly Straight with forward input keeps the height to two
            // decimals.
            Assert.Equal(y, Camera.main.transform.position.y, 2);
            p.Run("press buttonStopFlying");
            Assert.True(!CameraController.Current.IsFlying && On("buttonJump") && !On("buttonStopFlying"));
        }

        // Toolbar and tool bag.
        [Fact]
        public void BagItemDraggedToToolbarIsBuiltWith()
        {
            var p = Start("Bag").Run("press buttonToolBag", "press buttonTerrainItemType");
            var first = Bag[0].CurrentItem;
            // The bag shows the terrain page, the game counts as menu-open, and the first slot
            // holds a terrain item.
            Assert.True(GameController.Current.GameMode == GameController.GameModes.MenuOpen && first.InventoryItemType == InventoryItemTypes.TerrainItem);
            p.Run("drag panelItemsContainer/Flower1 slot3", "press panelToolBag/buttonClose", "press slot3");
            // Dragging Flower1 onto toolbar slot 3 and pressing that slot selects it; this only
            // passes if Flower1 is the bag's first terrain item.
            Assert.True(first == Bar[3].CurrentItem && first.Name == UI.textCurrentItemName.text);
        }

        // Rule of the tool bag: a drop refused for its type changes no slot.
        [Fact]
        public void DropOfAnotherTypeIsRefused()
        {
            var p = Start("Refuse").Run("press buttonToolBag", "drag \"panelItemsContainer/Grass 1\" slot0", "press buttonTerrainItemType");
            var (a, b) = (Bar[0].CurrentItem, Bag[0].CurrentItem);
            // Slot 0 holds Grass 1 from the first page; dragging it onto a terrain-page item is
            // refused, so neither slot changes.
            p.Run("drag slot0 panelItemsContainer/Flower1");
            Assert.True(a == Bar[0].CurrentItem && b == Bag[0].CurrentItem);
        }

        // A press of a bag slot chooses its item to build or use, on every page.
        [Fact]
        public void BagSlotPressChoosesItsItem()
        {
            var p = Start("Press").Run("press buttonToolBag", "press panelItemsContainer/Sand 3");
            Assert.Equal(JalleNor.PixCraft.BlockPack.BlockPackController.Current.GetBlockKeyByName("Sand 3"), WorldController.Current.CurrentBlockToBuildWithKey);
            // The lamp is granted before switching to the item page, so it is listed there.
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Lamp", 1);
            p.Run("press buttonItemType", "press panelItemsContainer/Lamp");
            Assert.Equal("Lamp", JalleNor.PixCraft.Items.ItemsController.Current.Items[WorldController.Current.CurrentItemToBuildWithIndex].Name);
        }

        // Options.
        [Fact]
        public void OptionsAreApplied()
        {
            Start("Options").Run("press buttonMenu", "press buttonLow", "press buttonSFXOff", "press buttonBGMOff", "press buttonDisableLighting", "press buttonParticipationModeSpectator", "press buttonResume");
            // With none negative, the sum is 0 only when the quality level is 0 and both audio
            // prefs are 0; an unset pref counts as 1.
            Assert.Equal(0, QualitySettings.GetQualityLevel() + PlayerPrefs.GetInt("AudioSFXOn", 1) + PlayerPrefs.GetInt("AudioBGMOn", 1));
            // Spectator mode hides the toolbar, and lighting is off.
            Assert.False(WorldController.Current.LightingEnabled || On("panelToolbar"));
        }

        // Menus and dialogs.
        [Fact]
        public void MenusAndDialogs()
        {
            var p = new Play("Menus").Run("world Menus", "wait", "press buttonNext");
            Assert.StartsWith("Build, mine", UI.panelText.textText.text);
            Close(p).Run("press buttonMenu", "press buttonSaveGame");
            // Saving shows both the about panel and the saving panel, and the saving panel hides
            // within 400 frames.
            Assert.True(On("panelAboutPixCraft") && On("panelSavingGame"));
            Assert.True(p.Game.FramesUntil(() => !On("panelSavingGame"), 400));
            p.Run("press buttonResume", "press buttonBlockRotation", "press buttonShapeSlopeMid", "press buttonRotationDownLeft");
            // The slope-mid shape is image 8 and the down-left rotation is image 6 in their
            // arrays.
            Assert.True(UI.BlockShapeImages[8] == UI.imageCurrentShape.sprite && UI.BlockRotationStateImages[6] == UI.imageCurrentRotation.sprite);
            PlayerController.Current.PersistentPlayerProperties.AddCoins(7);
            UI.ShowMaterialCollected(MiningMaterialTypes.Wood);
            // Coins update their label; a collected material spawns an animated sprite under the
            // main UI panel, and 30 frames later it is gone.
            Assert.True("7" == UI.textPlayerCoins.text && UI.panelMainUI.transform == Object.FindObjectOfType<AnimatedSpriteBezier>().transform.parent);
            p.Run("frames 30");
            Assert.Null(Object.FindObjectOfType<AnimatedSpriteBezier>());
        }

        // Languages.
        [Fact]
        public void LanguageChangeRefreshesTexts()
        {
            var p = Start("Lang").Run("press buttonMenu", "press buttonChineseSimplified");
            // In Simplified Chinese, empty slot 7 shows its localized label, and the coin label
            // reads 0.
            Assert.True(Bar[7].textName.text == "空" && UI.textPlayerCoins.text == "0");
            Exit(p);
            PlayerPrefs.SetString("InstalledGameVersion", "0.9"); // the game updated
            p.Run("world Lang2", "wait");
            // After the installed version pref changes, loading another world shows a welcome text
            // in the language chosen earlier.
            Assert.StartsWith("欢迎", UI.panelText.textText.text);
        }

        // Rule of languages: a missing key shows as itself.
        [Fact]
        public void MissingKeyGivesTheKey() =>
            Assert.Equal("text.None", new GameObject("T").AddComponent<LocalizationController>().GetValue("text.None"));

        // Contact us.
        [Fact]
        public void ContactUsPostsToTheServer()
        {
            var got = new List<string>();
            // The contact address variable is set for the world load and the first submit, then
            // cleared.
            System.Environment.SetEnvironmentVariable("PIXCRAFT_CONTACT_URL", "http://localhost:53977/c");
            var p = Start("Contact").Run("press buttonMenu", "press buttonSubmit");
            System.Environment.SetEnvironmentVariable("PIXCRAFT_CONTACT_URL", null);
            // An empty submit shows the please-enter-text panel.
            Assert.True(On("panelContactPleaseEnterText"));
            var contact = Object.FindObjectOfType<PanelContactUs>();
            p.Run("type inputText Hi", "press buttonSubmit"); // no server yet: not sent, the text is kept
            // With nothing listening, the send fails: submit becomes usable again within 200
            // frames, there is no thank-you panel, the text stays, and the last effect played is
            // the not-sent sound.
            Assert.True(p.Game.FramesUntil(() => contact.buttonSubmit.interactable, 200) && !On("panelContactUsThankYou") && contact.inputText.text == "Hi");
            Assert.Equal(PlayerScopeSoundController.Current.UIMessageNotSent, PlayerScopeSoundController.Current.AudioSourceSfx.Played.Last());
            // The stub server adds each received body to got and is disposed at the end of the
            // test.
            using var s = PixCraft.Stubs.ContactServer.Start("http://localhost:53977/", got.Add);
            p.Run("press buttonSubmit");
            Assert.True(p.Game.FramesUntil(() => On("panelContactUsThankYou"), 200));
            // The single body holds the typed text, followed by version and build target lines.
            Assert.Contains("Hi\nVersion: '1.0.0'\nBuild Target: 'Standard'", got.Single());
        }

        // Screenshot, screen keys.
        [Fact]
        public void ScreenshotAndScreenKeys()
        {
            var p = Start("Shots").Run("key Escape", "key Escape");
            // The two Escape presses leave a screenshot file in the world folder's screenshots
            // directory.
            Assert.True(File.Exists(NewWorldManager.WorldDataPath + "/screenshots/screenshot2.png"));
            p.Run("key P");
            // P leaves fullscreen, and O sets the width to 1024.
            Assert.False(Screen.fullScreen);
            p.Run("key O");
            Assert.Equal(1024, Screen.width);
        }

        // Main menu, second world.
        [Fact]
        public void MainMenuThenASecondWorld()
        {
            var p = Start("One").Run("press buttonMenu", "press buttonExitWithoutSaving");
            // Exiting without saving passes through the main-menu loading scene; one frame later
            // the world manager is active and no game controller remains.
            Assert.True(p.Game.FramesUntil(() => Engine.ActiveScene == Scenes.LoadMainMenu, 400));
            p.Run("frames 1");
            Assert.True(Engine.ActiveScene == Scenes.WorldManager && GameController.Current == null);
            Assert.Empty(Engine.Errors);
            // A second world then loads by name and becomes the current world.
            Assert.True(p.Run("world Two", "wait").Game.IsWorldLoaded && NewWorldManager.CurrentWorldName == "Two");
        }

        // Analytics and ads.
        [Fact]
        public void AnalyticsAndAds()
        {
            // Clearing the events first means only this run's events are checked.
            Analytics.Events.Clear();
            Exit(Start("Stats").Run("press buttonBlockRotation", "press buttonShapeFlat"));
            // The shape press logs an event carrying the flat shape's name, leaving the world logs
            // play time, and ads are initialized.
            Assert.Contains(Analytics.Events, e => e.data.Values.Contains("Block Shape - Flat"));
            Assert.Contains(Analytics.Events, e => e.name == "PixCraft.PlayTime");
            Assert.True(UnityEngine.Advertisements.Advertisement.isInitialized);
        }
    }
}
