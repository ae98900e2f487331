/*
 * Stores the player's settings and holdings in Unity PlayerPrefs. Each property reads or writes
 * its own key on every access and falls back to a default when the key is absent, so no in-memory
 * copy needs keeping in sync. Inventory counts live under keys built from an item's type and name.
 * Every coin or inventory change refreshes the UI through static Current instances, which must
 * exist when these methods run. Booleans are stored as 1 or 0, and the game time is stored as a
 * round-trip UTC string and returned in local time.
 */
using System;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Graphics;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Shop;
using JalleNor.PixCraft.UI;
using UnityEngine;

namespace JalleNor.PixCraft.Player
{
    public class PersistentPlayerProperties
    {
        public int Coins
        {
            // A missing key reads as 0 coins. The setter is private, so changes go through
            // AddCoins and SubtractCoins, which refresh the coin display.
            get { return PlayerPrefs.GetInt("Coins", 0); }
            private set { PlayerPrefs.SetInt("Coins", value); }
        }

        public string InstalledGameVersion
        {
            get { return PlayerPrefs.GetString("InstalledGameVersion", string.Empty); }
            set { PlayerPrefs.SetString("InstalledGameVersion", value); }
        }

        public bool HasDisplayedAmazonUndergroundInvitation
        {
            // Any stored value other than 1 reads as false.
            get { return PlayerPrefs.GetInt("HasDisplayedAmazonUndergroundInvitation", 0) == 1; }
            set { PlayerPrefs.SetInt("HasDisplayedAmazonUndergroundInvitation", value ? 1 : 0); }
        }

        public GraphicsLevels GraphicsLevel
        {
            // The enum is stored as its integer value, so reordering GraphicsLevels would change
            // what saved values mean.
            get { return (GraphicsLevels)PlayerPrefs.GetInt("GraphicsLevel", (int)GraphicsLevels.Medium); }
            set { PlayerPrefs.SetInt("GraphicsLevel", (int)value); }
        }

        public bool AudioSFXOn
        {
            // Sound effects default to on when nothing has been saved.
            get { return PlayerPrefs.GetInt("AudioSFXOn", 1) == 1; }
            set { PlayerPrefs.SetInt("AudioSFXOn", value ? 1 : 0); }
        }

        public bool AudioBGMOn
        {
            get { return PlayerPrefs.GetInt("AudioBGMOn", 1) == 1; }
            set { PlayerPrefs.SetInt("AudioBGMOn", value ? 1 : 0); }
        }

        public SystemLanguage Language
        {
            get { return (SystemLanguage)PlayerPrefs.GetInt("Language", (int)SystemLanguage.Unknown); }
            // Saving the language refreshes every localized UI component right away.
            set { PlayerPrefs.SetInt("Language", (int)value); Localization.LocalizedUIComponent.RefreshAllLanguage(); }
        }

        public DateTime CurrentGameTime
        {
            get
            {
                // The default is built in local time and converted to UTC in the round-trip "o"
                // format, the same form the setter writes.
                var defaultTime = new DateTime(2000, 1, 1, 12, 0, 0).ToUniversalTime().ToString("o");
                var t = PlayerPrefs.GetString("CurrentGameTime", defaultTime);
                // Parse reads the UTC marker in the round-trip string, so a value written by the
                // setter comes back as the same moment in local time.
                return DateTime.Parse(t).ToLocalTime();
            }
            set
            {
                var t = value.ToUniversalTime().ToString("o");
                PlayerPrefs.SetString("CurrentGameTime", t);
            }
        }

        public void AddCoins(int coinsToAdd)
        {
            Coins += coinsToAdd;
            // The display is refreshed after the write, so it shows the stored total.
            LevelCanvasController.Current.UpdatePlayerCoins();
        }

        public bool SubtractCoins(int coinsToSubtract)
        {
            // In the premium version the balance check is skipped and nothing is deducted, yet the
            // method returns true. Otherwise a cost above the balance fails with no change: with
            // 30 coins, a cost of 50 returns false, while a cost of 20 leaves 10.
            if (!GameController.Current.IsPremiumVersion && (Coins - coinsToSubtract) < 0)
            {
                return false;
            }

            Coins -= GameController.Current.IsPremiumVersion ? 0 : coinsToSubtract;
            LevelCanvasController.Current.UpdatePlayerCoins();
            return true;
        }

        public void UpdateInventoryItemAmount(InventoryItem item)
        {
            var saveKey = GetInventoryItemSaveKey(item);
            PlayerPrefs.SetInt(saveKey, item.Amount);
            // PlayerPrefs.Save writes to disk now instead of waiting for the application to quit.
            PlayerPrefs.Save();

            Inventory.Inventory.Current.UpdateInventoryAmounts(item.InventoryItemType);
            LevelCanvasController.Current.RefreshCurrentInventoryItemToUse();
        }

        /// <summary>
        /// When this returns false, the ref argument is left unchanged.
        /// </summary>
        public bool GetInventoryItemAmount(PurchasableItem item, ref int amount)
        {
            return GetInventoryItemAmount(item.InventoryItemType, item.Name, ref amount);
        }

        public bool GetInventoryItemAmount(InventoryItem item, ref int amount)
        {
            return GetInventoryItemAmount(item.InventoryItemType, item.Name, ref amount);
        }

        public bool GetInventoryItemAmount(InventoryItemTypes type, string itemName, ref int amount)
        {
            var saveKey = GetInventoryItemSaveKey(type, itemName);

            // HasKey distinguishes an item that was never stored from a stored zero.
            if (!PlayerPrefs.HasKey(saveKey))
            {
                return false;
            }

            amount = PlayerPrefs.GetInt(saveKey, 0);
            return true;
        }

        public void AddInventoryItems(PurchasableItem item, int numberOfUnits)
        {
            var saveKey = GetInventoryItemSaveKey(item);
            if (PlayerPrefs.HasKey(saveKey))
            {
                // A purchase adds to the stored count; for example, 3 stored plus 5 bought saves
                // 8. With no key yet, the purchase amount becomes the count.
                numberOfUnits += PlayerPrefs.GetInt(saveKey, 0);
            }

            PlayerPrefs.SetInt(saveKey, numberOfUnits);
            PlayerPrefs.Save();

            Inventory.Inventory.Current.UpdateInventoryAmounts(item.InventoryItemType);
            LevelCanvasController.Current.RefreshCurrentInventoryItemToUse();
        }

        public bool SubtractInventoryItems(SellableItem item, int numberOfUnits)
        {
            var saveKey = GetInventoryItemSaveKey(item);
            if (!PlayerPrefs.HasKey(saveKey))
            {
                return false;
            }

            var amount = PlayerPrefs.GetInt(saveKey, 0);
            // The sale is refused rather than going below zero: with 2 stored, selling 3 returns
            // false and 2 remain.
            if (amount < numberOfUnits)
            {
                return false;
            }

            amount -= numberOfUnits;
            PlayerPrefs.SetInt(saveKey, amount);
            PlayerPrefs.Save();

            Inventory.Inventory.Current.UpdateInventoryAmounts(item.InventoryItemType);
            LevelCanvasController.Current.RefreshCurrentInventoryItemToUse();

            return true;
        }

        private string GetInventoryItemSaveKey(InventoryItem item)
        {
            return GetInventoryItemSaveKey(item.InventoryItemType, item.Name);
        }

        private string GetInventoryItemSaveKey(SellableItem item)
        {
            return GetInventoryItemSaveKey(item.InventoryItemType, item.Name);
        }

        private string GetInventoryItemSaveKey(PurchasableItem item)
        {
            return GetInventoryItemSaveKey(item.InventoryItemType, item.Name);
        }

        private string GetInventoryItemSaveKey(InventoryItemTypes type, string name)
        {
            // The key is the enum member's name and the item name joined by an underscore, so
            // renaming either one changes the key and the saved amount is no longer found.
            return string.Format("{0}_{1}", type, name);
        }
    }
}
