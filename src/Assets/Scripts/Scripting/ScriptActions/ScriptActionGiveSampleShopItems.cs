/*
 * Script action in which a shopkeeper hands out free samples of every common item, each only once,
 * remembered in PlayerPrefs. Each Update fetches the common items, finds the first one not yet
 * marked as received and drives a two-dialog exchange for it: first the shopkeeper's line with
 * Title and Image, then a received notice, after which AmountToGive is added to the inventory and
 * the item is marked. Update returns false while any common item is unmarked and true once all
 * are, so common items added later are offered on a later run.
 */
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.UI;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.Scripting.ScriptActions
{
    public class ScriptActionGiveSampleShopItems : IScriptAction
    {
        /// <summary>
        /// Shopkeeper1 shows the shopkeeper's line and GiveItem1 the received notice; the state
        /// goes back to Shopkeeper1 after each gift, and Reset does not touch it.
        /// </summary>
        private enum State { Shopkeeper1 = 0, GiveItem1 }
        private State _state;

        private string _title = string.Empty;
        /// <summary>
        /// Ten of each sample item are given; the property is private, so no caller can change the
        /// amount.
        /// </summary>
        private int _amountToGive = 10;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public Sprite Image 
        { get; set; }

        #region "Public: Properties"

        private State CurrentState
        {
            get { return _state; }
            set { _state = value; }
        }

        private int AmountToGive
        {
            get { return _amountToGive; }
            set { _amountToGive = value; }
        }

        #endregion

        #region "Public: Methods"

        public void Reset()
        { }

        public bool Update()
        {
            //Get common items
            List<Item> shopItems = ItemsController.Current.GetItemsByRarityType(ItemRarityTypes.Common);

            //Give each
            foreach (Item item in shopItems)
            {
                //Already received?
                string playerPrefKey = string.Format("SampleShopItems_ReceivedFree_{0}", item.Name);
                // A missing key defaults to 0, so an item that was never given counts as not
                // received.
                bool receivedFreeItem = PlayerPrefs.GetInt(playerPrefKey, 0) == 1 ? true : false;

                // Returns false even on the call that gives the item, so the next item is handled
                // from the next Update. Example: with two unmarked common items and each dialog
                // acknowledged on its first call, four calls show the dialogs and the fifth
                // returns true.
                if (!receivedFreeItem)
                {
                    //Received item
                    if (GivePlayerItem(item.Name))
                    {
                        //Save state
                        PlayerPrefs.SetInt(playerPrefKey, 1);
                    }

                    //Not completed - need npc to know that he has an item to give you
                    return false;
                }
            }

            //Else, completed all for now
            return true;
        }

        private bool GivePlayerItem(string itemName)
        {
            //Give - complete when dialog acknowledged

            //Header
            string text = LocalizationController.Current.GetValue("text.FavoriteCustomer");
            text = string.Format("{0} '{1}'.", text, itemName);

            // The shopkeeper line is built on every call but shown only in Shopkeeper1; in
            // GiveItem1 the text is rebuilt below.
            if (CurrentState == State.Shopkeeper1)
            {
                //Shopkeeper says item
                if (LevelCanvasController.Current.DisplayText(text, Title, Image))
                    CurrentState = State.GiveItem1;
            }
            else if (CurrentState == State.GiveItem1)
            {
                //NPC gives item
                text = LocalizationController.Current.GetValue("text.YouHaveReceived");
                text = string.Format("{0} {1} x '{2}'!", text, AmountToGive, itemName);
                string title = LocalizationController.Current.GetValue("text.FreeSamples");

                // The item is looked up by name for its thumbnail, and the state is reset to
                // Shopkeeper1 before the next item starts.
                if (LevelCanvasController.Current.DisplayText(text, title, ItemsController.Current.GetItem(itemName).Thumbnail))
                {
                    //Advance
                    CurrentState = State.Shopkeeper1;

                    //Give item
                    Inventory.Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, itemName, AmountToGive);

                    //Complete
                    return true;
                }
            }

            //Not complete
            return false;
        }
        #endregion
    }
}
