/*
 * Sends Unity Analytics custom events for gameplay actions. Each public method builds a fresh
 * dictionary of event-specific parameters and hands it to SendEvent, which appends the game
 * version and build target before calling Analytics.CustomEvent. Other code reaches it through the
 * static Current set in Awake. Block events resolve a name through BlockPackController, and
 * SendEvent reads GameController, so both of those singletons must be live whenever an event
 * fires.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.World.TerrainItems;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.Library;
using JalleNor.PixCraft.Shop;

namespace JalleNor.PixCraft.Advertising
{
    public class AnalyticsController : MonoBehaviour
    {
        /// <summary>
        /// Event names, passed unchanged as the custom event name.
        /// </summary>
        public const string Event_PlayTime = "PixCraft.PlayTime";
        public const string Event_BlockBuilt = "PixCraft.BlockBuilt";
        public const string Event_DecalPlaced = "PixCraft.DecalPlaced";
        public const string Event_ItemPlaced = "PixCraft.ItemPlaced";
        public const string Event_TerrainItemPlaced = "PixCraft.TerrainItemPlaced";
        public const string Event_MenuButtonClicked = "PixCraft.MenuButtonClicked";
        public const string Event_NPCActivated = "PixCraft.NPCActivated";
        public const string Event_LibraryBookOpened = "PixCraft.LibraryBookOpened";
        public const string Event_PurchaseMade = "PixCraft.PurchaseMade";
        public const string Event_SaleMade = "PixCraft.SaleMade";
        public const string Event_TreasureChestOpened = "PixCraft.TreasureChestOpened";
        public const string Event_TreasureChestItemObtained = "PixCraft.TreasureChestItemObtained";

        /// <summary>
        /// Parameter keys used inside event dictionaries; GameVersion and BuildTarget are added to
        /// every event by SendEvent, so a caller that also added them would make Dictionary.Add
        /// throw.
        /// </summary>
        public const string EventLabel_GameVersion = "Version";
        public const string EventLabel_BuildTarget = "Build Target";
        public const string EventLabel_PlayTime = "Time in Seconds";
        public const string EventLabel_NumberOfCoins = "Number of Coins";
        public const string EventLabel_NumberOfBlocksBuilt = "Number of Blocks Built";
        public const string EventLabel_NumberOfBlocksDestroyed = "Number of Blocks Destroyed";
        public const string EventLabel_NumberOfDecalsPlaced = "Number of Decals Placed";
        public const string EventLabel_NumberOfItemsPlaced = "Number of Items Placed";
        public const string EventLabel_NumberOfItemsRecalled= "Number of Items Recalled";
        public const string EventLabel_NumberOfTerrainItemsPlaced = "Number of Terrain Items Placed";
        public const string EventLabel_AmountOfWoodMined = "Amount of Wood Mined";
        public const string EventLabel_BlockName = "Block Name";
        public const string EventLabel_ItemName = "Item Name";
        public const string EventLabel_TerrainItemName = "Terrain Item Name";
        public const string EventLabel_MenuButton = "Menu Button";
        public const string EventLabel_NPCClassType = "NPC Class Type";
        public const string EventLabel_LibraryBookName = "Library Book Name";
        public const string EventLabel_NumberOfUnits = "Number of Units";

        /// <summary>
        /// Assigned in Awake; if several instances wake, the last one wins.
        /// </summary>
        public static AnalyticsController Current = null;
    
        public AnalyticsController() { }

        /// <summary>
        /// blockKey is decoded by BlockPackController into pack, collection and detail indices, so
        /// a key whose indices fall outside the lists throws before any event is sent.
        /// </summary>
        public void BlockBuilt(int blockKey)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            string blockName = BlockPackController.Current.GetBlockByKey(blockKey).Name;
            dict.Add(EventLabel_BlockName, blockName);
            
            SendEvent(Event_BlockBuilt, dict);
        }

        /// <summary>
        /// Same name lookup as BlockBuilt, reported under the decal event.
        /// </summary>
        public void DecalPlaced(int blockKey)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            string blockName = BlockPackController.Current.GetBlockByKey(blockKey).Name;
            dict.Add(EventLabel_BlockName, blockName);
            
            SendEvent(Event_DecalPlaced, dict);
        }

        /// <summary>
        /// Item, book and chest-item events read Name directly from the argument, so a null
        /// argument throws before sending.
        /// </summary>
        public void ItemPlaced(Item item)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(EventLabel_ItemName, item.Name);
            
            SendEvent(Event_ItemPlaced, dict);
        }

        /// <summary>
        /// The enum is sent as its ToString name, not its numeric value.
        /// </summary>
        public void TerrainItemPlaced(TerrainItemTypes type)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(EventLabel_TerrainItemName, type.ToString());
            
            SendEvent(Event_TerrainItemPlaced, dict);
        }

        public void MenuButtonClicked(string buttonName)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(EventLabel_MenuButton, buttonName);
            
            SendEvent(Event_MenuButtonClicked, dict);
        }

        /// <summary>
        /// Unlike TerrainItemPlaced, the enum value itself goes into the dictionary rather than its
        /// string name.
        /// </summary>
        public void NPCActivated(NPCClassTypes type)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(EventLabel_NPCClassType, type);
            
            SendEvent(Event_NPCActivated, dict);
        }

        public void LibraryBookOpened(Book book)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(EventLabel_LibraryBookName, book.Name);

            SendEvent(Event_LibraryBookOpened, dict);
        }

        /// <summary>
        /// Purchases and sales share the ItemName and NumberOfUnits keys and are told apart only by
        /// event name.
        /// </summary>
        public void PurchaseMade(PurchasableItem item, int numberOfUnits)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(EventLabel_ItemName, item.Name);
            dict.Add(EventLabel_NumberOfUnits, numberOfUnits);

            SendEvent(Event_PurchaseMade, dict);
        }

        public void SaleMade(SellableItem item, int numberOfUnits)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(EventLabel_ItemName, item.Name);
            dict.Add(EventLabel_NumberOfUnits, numberOfUnits);
            
            SendEvent(Event_SaleMade, dict);
        }

        /// <summary>
        /// Carries no parameters of its own, so only version and build target are sent.
        /// </summary>
        public void TreasureChestOpened()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            SendEvent(Event_TreasureChestOpened, dict);
        }

        public void TreasureChestItemObtained(Item item)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add(EventLabel_ItemName, item.Name);
            
            SendEvent(Event_TreasureChestItemObtained, dict);
        }

        private void Awake()
        {
            Current = this;
        }
        
        /// <summary>
        /// Adds to the caller's dictionary; every public method creates a new one, so the two
        /// appended keys never collide. GameController.Current must already be assigned.
        /// </summary>
        private void SendEvent(string eventName, Dictionary<string, object> dict)
        {
            dict.Add(EventLabel_GameVersion, Application.version);
            dict.Add(EventLabel_BuildTarget, GameController.Current.GameBuildTarget);
            Analytics.CustomEvent(eventName, dict);
        }

    }
}
