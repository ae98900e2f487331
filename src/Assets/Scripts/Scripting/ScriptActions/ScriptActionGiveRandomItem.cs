/*
 * Script action that awards a randomly chosen item of a set rarity. Reset draws the item from
 * ItemsController, and ItemToGive stays null until it does, so Reset must run before Update.
 * Update shows a dialog on each call and reports completion only when DisplayText returns true; on
 * that call the item is added to the inventory and reported to analytics.
 */
using JalleNor.PixCraft.Advertising;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World.Biomes;
using UnityEngine;

namespace JalleNor.PixCraft.Scripting.ScriptActions
{
    public class ScriptActionGiveRandomItem : IScriptAction
    {
        private int _amountToGive = 1;
        private ItemRarityTypes _rarityType;
        private Item _itemToGive;

        #region "Public: Properties"

        /// <summary>
        /// Fixed at 1, since nothing in this class changes it.
        /// </summary>
        private int AmountToGive
        {
            get { return _amountToGive; }
            set { _amountToGive = value; }
        }

        public ItemRarityTypes RarityType
        {
            get { return _rarityType; }
            set { _rarityType = value; }
        }

        private Item ItemToGive
        {
            get { return _itemToGive; }
            set { _itemToGive = value; }
        }
        #endregion

        #region "Public: Methods"

        public void Reset()
        { ItemToGive = ItemsController.Current.GetRandomItem(RarityType); }

        public bool Update()
        { return GivePlayerItem(); }


        private bool GivePlayerItem()
        {
            //Give - complete only when dialog has been acknowledged

            //Dialog
            string text = string.Format("You have received {0} x '{1}'!", AmountToGive, ItemToGive.Name);
            // The article is "an" only for Uncommon; for example, Common gives "You got a Common
            // item!".
            string title = string.Format("You got {0} {1} item!", ItemToGive.RarityType == ItemRarityTypes.Uncommon ? "an" : "a", ItemToGive.RarityType);
 
            // The item is granted only on a call where DisplayText returns true; until then the
            // action keeps being updated with the same drawn item.
            if (LevelCanvasController.Current.DisplayText(text, title, ItemToGive.Thumbnail))
            {
                //Give item
                Inventory.Inventory.Current.IncreaseItemAmount(InventoryItemTypes.Item, ItemToGive.Name, AmountToGive);

                //Analytics
                AnalyticsController.Current.TreasureChestItemObtained(ItemToGive);

                //Complete
                return true;
            }

            //Not complete
            return false;
        }
        #endregion



    }
}
