/*
 * Drives the shop's buy panel. SetPurchasableItem shows an item and resets the quantity to 1, the
 * increase and decrease methods change the quantity, and UpdateDisplay recomputes the total and
 * the coins left after buying. The buy button is enabled only while the coins left are zero or
 * more. PerformSale checks that button before purchasing through the commerce controller and
 * hiding the panel.
 */
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Player;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Shop
{
    public class BuyItemPanel : MonoBehaviour
    {
        public Image imageThumbnail;
        public Text  textName;
        public Text  textAmount;
        public Text  textTotal;
        public Text  textCoins;
        public Text  textCoinsNegative;
        public Button buttonBuy;

        private int _currentNumberOfItems = 1;
        /// <summary>
        /// Starts as the Empty item until SetPurchasableItem is called.
        /// </summary>
        private PurchasableItem _purchasableItem = PurchasableItem.Empty;


        public int CurrentNumberOfItems
        {
            get { return _currentNumberOfItems;  }
            set { _currentNumberOfItems = value; }
        }

        public PurchasableItem PurchasableItem
        {
            get { return _purchasableItem;  }
            set { _purchasableItem = value; }
        }


        public void SetPurchasableItem(PurchasableItem item)
        {
            CurrentNumberOfItems = 1;
            imageThumbnail.sprite = item.Thumbnail;
            textName.text         = item.Name;
            PurchasableItem       = item;
            UpdateDisplay();
        }


        public void IncreaseAmount()
        {
            // The next quantity is priced first and accepted only if the player's coins cover that
            // total. This method therefore only raises the amount to a quantity the player can pay
            // for.
            int total = CommerceController.Current.GetTotalCoinsForTransaction(PurchasableItem.UnitCostBuy, CurrentNumberOfItems + 1);
            if (total <= PlayerController.Current.PersistentPlayerProperties.Coins)
            {
                CurrentNumberOfItems++;
                UpdateDisplay();
            }
        }


        public void DecreaseAmount()
        {
            CurrentNumberOfItems--;
            // Clamps the quantity so that decreasing never goes below 1.
            if (CurrentNumberOfItems < 1)
                CurrentNumberOfItems = 1;

            UpdateDisplay();
        }


        public void PerformSale()
        {
            // Uses the button state set by the last UpdateDisplay as the affordability check.
            if (buttonBuy.interactable == false)
                return;

            CommerceController.Current.PerformPurchase(PurchasableItem, CurrentNumberOfItems);
            ShopController.Current.HideBuyItemPanel(true);
        }


        private void UpdateDisplay()
        {
            int total = CommerceController.Current.GetTotalCoinsForTransaction(PurchasableItem.UnitCostBuy, CurrentNumberOfItems);
            textAmount.text = CurrentNumberOfItems.ToString();
            textTotal.text  = total.ToString();

            // In the premium version the remaining coins are shown as 0 and buying stays enabled.
            // Otherwise, with 100 coins and a total of 120, coins is -20: the negative text shows
            // -20 and the buy button is disabled.
            int coins = GameController.Current.IsPremiumVersion ? 0 : PlayerController.Current.PersistentPlayerProperties.Coins - total;
            if (coins >= 0)
            {
                textCoins.text = coins.ToString();
                textCoinsNegative.gameObject.SetActive(false);
                textCoins.gameObject.SetActive(true);
                buttonBuy.interactable = true;
            }
            else
            {
                textCoinsNegative.text = coins.ToString();
                textCoins.gameObject.SetActive(false);
                textCoinsNegative.gameObject.SetActive(true);
                buttonBuy.interactable = false;
            }
        }
    }
}
