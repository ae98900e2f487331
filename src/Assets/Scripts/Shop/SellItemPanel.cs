/*
 * Dialog for choosing how many units of one held item to sell. It shows the coin total and the
 * balance after the sale. ShopController opens it with SetSellableItem, and the buttons step the
 * amount between 1 and the units held. PerformSale hands the chosen amount to CommerceController
 * and closes the dialog, which rebuilds the shop slots.
 */
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Player;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Shop
{
	public class SellItemPanel : MonoBehaviour
	{
		public Image imageThumbnail;

		public Text textName;

		public Text textAmount;

		public Text textTotal;

		public Text textTotalNumberOfItems;

		public Text textCoins;

		private int _currentNumberOfItems = 1;

		private SellableItem _sellableItem = SellableItem.Empty;

		public int CurrentNumberOfItems { get { return this._currentNumberOfItems; } set { this._currentNumberOfItems = value; } }

		public SellableItem SellableItem { get { return this._sellableItem; } set { this._sellableItem = value; } }

		public void SetSellableItem(SellableItem item)
		{
			this.CurrentNumberOfItems = 1;

			this.imageThumbnail.sprite = item.Thumbnail;
			this.textName.text = item.Name;
			this.textTotalNumberOfItems.text = item.MaximumUnits.ToString();

			// Stored before UpdateDisplay, which reads its UnitCost.
			this.SellableItem = item;

			this.UpdateDisplay();
		}

		public void IncreaseAmount()
		{
			this.CurrentNumberOfItems++;

			if (this.CurrentNumberOfItems > this.SellableItem.MaximumUnits)
			{
				this.CurrentNumberOfItems = this.SellableItem.MaximumUnits;
			}

			this.UpdateDisplay();
		}

		public void DecreaseAmount()
		{
			this.CurrentNumberOfItems--;

			if (this.CurrentNumberOfItems < 1)
			{
				this.CurrentNumberOfItems = 1;
			}

			this.UpdateDisplay();
		}

		public void PerformSale()
		{
			// Whatever the outcome of the sale, the panel closes and HideSellItemPanel rebuilds
			// the slots from the current inventory.
			CommerceController.Current.PerformSale(this.SellableItem, this.CurrentNumberOfItems);

			ShopController.Current.HideSellItemPanel();
		}

		private void UpdateDisplay()
		{
			int totalCoins = CommerceController.Current.GetTotalCoinsForTransaction(this.SellableItem.UnitCost, this.CurrentNumberOfItems);

			this.textAmount.text = this.CurrentNumberOfItems.ToString();
			this.textTotal.text = totalCoins.ToString();

			// Shows the balance as it would be after the sale: with 40 coins, selling 3 at 5 shows
			// 55. In the premium version both figures read 0.
			int availableCoins = GameController.Current.IsPremiumVersion ? 0 : PlayerController.Current.PersistentPlayerProperties.Coins + totalCoins;

			this.textCoins.text = availableCoins.ToString();
		}
	}
}
