/*
 * Drives the Shop scene through the Play host with scripted commands ("press", "frames", "wait",
 * "hold") and checks buying, selling, the shopkeeper's free samples and the librarian's books.
 * Start seeds the coins and language in PlayerPrefs before the world loads, then ReadDialog clicks
 * through the opening dialog. Talk waits for the player to stand still, spawns an NPC in front of
 * the camera and activates it. Assertions read the live controllers (player, inventory, commerce)
 * and active UI objects found by their hierarchy path.
 */
using System.Linq;
using System.Text.RegularExpressions;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Shop;
using JalleNor.PixCraft.World;
using PixCraft.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PixCraft.Tests
{
    /// <summary>Shop, coins and library jobs.</summary>
    public class ShopAndLibraryTests
    {
        /// <summary>
        /// With a dataPath the saved world folder is reopened without a fixed seed, and PlayerPrefs
        /// are left alone, so the coins and items saved earlier are what the test sees.
        /// </summary>
        private static Play Start(int coins, string dataPath = null, SystemLanguage language = SystemLanguage.Unknown)
        {
            var play = new Play("Shop", dataPath, dataPath == null ? 42 : null); // a fixed seed: the same terrain every run
            if (dataPath == null)
            {
                PlayerPrefs.SetInt("Coins", coins);
                PlayerPrefs.SetInt("Language", (int)language);
            }
            // Every test begins with the opening dialog already closed.
            return ReadDialog(play.Run("world Shop", "wait"));
        }

        /// <summary>Presses Next until the dialog has closed or the wanted panel shows.</summary>
        private static Play ReadDialog(Play play, string until = "panelText")
        {
            // With the default until, the loop runs while panelText is shown. With any other
            // panel, it runs while that panel is still hidden. It gives up after 30 rounds either
            // way.
            for (int i = 0; i < 30 && Shown(until) == (until == "panelText"); i++)
            {
                // Next is pressed only when visible; otherwise one frame passes so the dialog can
                // appear.
                play.Run(Shown("panelText/buttonNext") ? "press panelText/buttonNext" : "frames 1");
            }
            return play;
        }

        private static int Coins => PlayerController.Current.PersistentPlayerProperties.Coins;
        private static int Owned(string name) => Inventory.Current.GetItemAmount(InventoryItemTypes.Item, name);
        /// <summary>
        /// The leading "/" in the suffix check makes "panelBuyItem/buttonPlus" match under any
        /// parent chain but keeps "panelText" from matching an object named "xpanelText".
        /// </summary>
        private static bool Shown(string path) => Engine.Objects.Any(g => g.activeInHierarchy && (g.name == path || Path(g).EndsWith("/" + path)));
        private static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;
        /// <summary>
        /// Only errors whose stack trace mentions these systems fail a test. A null stack trace
        /// counts as empty, so it never matches.
        /// </summary>
        private static void NoErrorsInTheseJobs() => Assert.DoesNotContain(Engine.Errors, e => Regex.IsMatch(e.StackTrace ?? "", "Shop|Library|Scripting|NPC"));
        private static string TextOf(string path) => Game.Find<Text>(path).text;

        /// <summary>Once the player stands, talks to a new NPC of that class (or the given one) in front of them.</summary>
        private static StandardPersonController Talk(Play play, NPCClassTypes type, string until, StandardPersonController npc = null)
        {
            float last = -1;
            // Each frame compares the camera height with the previous frame's, and stops once two
            // frames match (the player has landed), or after 400 frames; last starts at -1 so the
            // first frame never matches.
            play.Game.FramesUntil(() => { float y = Camera.main.transform.position.y, l = last; last = y; return y == l; }, 400);
            if (npc == null)
            {
                // The avatar is parsed from the class name, so each NPC class used here needs an
                // AvatarTypes member of the same name.
                npc = (StandardPersonController)NPCController.Current.CreateNPC(System.Enum.Parse<AvatarTypes>(type.ToString()), type);
                npc.Animator ??= npc.Mesh.AddComponent<Animator>(); // avatar art may lack it (see NPCTests)
                // Two units along the camera's forward, so the NPC becomes the targeted one.
                npc.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 2;
            }
            Assert.True(play.Game.FramesUntil(() => WorldController.Current.CurrentlyTargetedNPC == npc, 20));
            // The extra frame lets the wanted panel finish opening before the caller asserts.
            ReadDialog(play.Run("press buttonActivateNPC"), until).Run("frames 1");
            return npc;
        }

        // Buy
        [Fact]
        public void BuyTakesCoinsAndAddsItemsThenClosingLetsThePlayerMove()
        {
            var play = Start(25).Run("press buttonShop");
            Assert.Equal(GameController.GameModes.MenuOpen, GameController.Current.GameMode);
            Assert.Equal(5, Game.FindObject("panelBuy").transform.childCount);
            // Two Plus presses give an amount of 2.
            play.Run("press panelBuy/Map Paper", "press panelBuyItem/buttonPlus", "press panelBuyItem/buttonPlus");
            Assert.Equal("2", TextOf("panelBuyItem/textAmount"));
            play.Run("press panelBuyItem/buttonBuy");
            // 25 − 5 leaves 20 coins paid for two Map Paper, 10 each.
            Assert.Equal(5, Coins);
            Assert.Equal(2, Owned("Map Paper"));
            Assert.False(Shown("panelBuyItem"));

            play.Run("press panelShop/buttonClose");
            Assert.Equal(GameController.GameModes.InGame, GameController.Current.GameMode);
            var before = Camera.main.transform.position;
            // Holding Vertical forward for 10 frames must move the camera, proving the input is
            // back after the menu closed.
            play.Run("hold Vertical 10 1");
            Assert.NotEqual(before.z, Camera.main.transform.position.z);
            NoErrorsInTheseJobs();
        }

        // Sell
        [Fact]
        public void SellRemovesItemsAndAddsCoinsThatSurviveARestart()
        {
            var play = Start(0);
            // Doors are added straight to the inventory, so the sell list has exactly one entry.
            Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, "Door", 4);
            play.Run("press buttonShop", "press panelShop/buttonSell");
            Assert.Equal(new[] { "Door" }, Game.FindObject("panelSell").transform.Cast<Transform>().Select(t => t.name));
            play.Run("press panelSell/Door", "press panelSellItem/buttonPlus", "press panelSellItem/buttonPlus", "press panelSellItem/buttonSell");
            // Three of the four doors were sold for 15 coins, 5 each, leaving 1.
            Assert.Equal(15, Coins);
            Assert.Equal(1, Owned("Door"));

            // Reopening from the same data folder skips the PlayerPrefs reset, so these values
            // come from the save.
            Start(0, play.DataPath);
            Assert.Equal(15, Coins);
            Assert.Equal(1, Owned("Door"));
        }

        // Free samples
        [Fact]
        public void ShopkeeperGivesEachCommonItemOnceAndOpensTheShop()
        {
            var play = Start(0);
            var npc = Talk(play, NPCClassTypes.Shopkeeper, "panelShop");
            Assert.True(Shown("panelShop"));
            // Ten each of the three common items; Dynamite is not a free sample.
            Assert.Equal(new[] { 10, 10, 10, 0 }, new[] { "Map Paper", "Door", "Map Marker", "Dynamite" }.Select(Owned));
            Assert.Equal(1, PlayerPrefs.GetInt("SampleShopItems_ReceivedFree_Door"));

            // rule: the samples are not given twice
            play.Run("press panelShop/buttonClose");
            // Passing the same NPC makes Talk skip spawning and just retarget it; the Door count
            // must stay at 10.
            Talk(play, NPCClassTypes.Shopkeeper, "panelShop", npc);
            Assert.True(Shown("panelShop"));
            Assert.Equal(10, Owned("Door"));
            NoErrorsInTheseJobs();
        }

        // Library
        [Fact]
        public void LibrarianOpensTheLibraryAndEachBookShowsItsTitleInThePlayersLanguageAndItsText()
        {
            // The language goes in through PlayerPrefs, and the book buttons are named by their
            // translated titles.
            var play = Start(0, null, SystemLanguage.ChineseSimplified);
            Talk(play, NPCClassTypes.Librarian, "panelLibrary");
            Assert.Equal(new[] { "村庄的历史", "用方块建造" }, Game.FindObject("panelBooks").transform.Cast<Transform>().Select(t => t.name));
            foreach (var (title, text) in new[] { ("村庄的历史", "Long ago"), ("用方块建造", "Choose a block") })
            {
                play.Run("press panelBooks/" + title);
                Assert.Equal(title, TextOf("panelLibraryBook/textTitle"));
                // Only the titles are translated here; the content is checked by its English
                // opening.
                Assert.StartsWith(text, TextOf("panelLibraryBook/textBookContent"));
                play.Run("press panelLibraryBook/buttonClose");
                Assert.False(Shown("panelLibraryBook"));
                Assert.True(Shown("panelLibrary"));
            }
            NoErrorsInTheseJobs();
        }

        // Rule of buying: the amount stops at what the coins pay for, and a purchase beyond the coins is refused
        [Fact]
        public void BuyingMoreThanTheCoinsAllowIsRefused()
        {
            // Three Plus presses on Lamp stop at 2, the most that 25 coins pay for.
            var play = Start(25).Run("press buttonShop", "press panelBuy/Lamp", "press panelBuyItem/buttonPlus", "press panelBuyItem/buttonPlus", "press panelBuyItem/buttonPlus");
            Assert.Equal("2", TextOf("panelBuyItem/textAmount"));
            // A direct purchase of 3 of the first listed item is refused and takes no coins.
            Assert.False(CommerceController.Current.PerformPurchase(CommerceController.Current.PurchasableItems.First(), 3));
            Assert.Equal(25, Coins);
            Assert.Equal(0, Owned("Map Paper"));
        }

        // Rule of selling: what the player does not own is neither listed nor sold
        [Fact]
        public void SellingWhatThePlayerDoesNotOwnIsRefused()
        {
            var play = Start(0).Run("press buttonShop", "press panelShop/buttonSell");
            Assert.Equal(0, Game.FindObject("panelSell").transform.childCount);
            Assert.True(Shown("panelShop/textNothingToSell"));
            // Selling 3 of an item the player owns none of is refused and adds no coins.
            Assert.False(CommerceController.Current.PerformSale(new SellableItem(CommerceController.Current.PurchasableItems.First(), 3), 3));
            Assert.Equal(0, Coins);
        }
    }
}
