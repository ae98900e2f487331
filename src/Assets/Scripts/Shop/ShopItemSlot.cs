/*
 * One row in the shop list, showing an item's picture, name, price and, on the sell page, the
 * units held. Clicking it opens the matching detail dialog. ShopController fills each new slot
 * through one of the two setters, so the other item stays Empty.
 */
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Inventory;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Shop
{
	public class ShopItemSlot : MonoBehaviour
	{
		public Image Thumbnail;

		public Text textName;

		public Text textCoins;

		public Text textAmount;

		private SellableItem _sellableItem = SellableItem.Empty;

		private PurchasableItem _purchasableItem = PurchasableItem.Empty;

		public SellableItem SellableItem { get { return this._sellableItem; } set { this._sellableItem = value; } }

		public PurchasableItem PurchasableItem { get { return this._purchasableItem; } set { this._purchasableItem = value; } }

		public void SetSellableItem(SellableItem item)
		{
			this.Thumbnail.sprite = item.Thumbnail;
			this.textName.text = item.Name;
			this.textCoins.text = item.UnitCost.ToString();
			this.textAmount.text = item.MaximumUnits.ToString();
			this.SellableItem = item;
		}

		public void SetPurchasableItem(PurchasableItem item)
		{
			this.Thumbnail.sprite = item.Thumbnail;
			this.textName.text = item.Name;
			this.textCoins.text = item.UnitCostBuy.ToString();
			// Buy rows leave the amount blank; only sell rows show units held.
			this.textAmount.text = string.Empty;
			this.PurchasableItem = item;
		}

		public void OnClick()
		{
			// Sellable is checked first; a slot with neither item set does nothing when clicked.
			if (!this.SellableItem.IsEmpty)
			{
				PlayerScopeSoundController.Current.PlayUILowTapSound();
				ShopController.Current.DisplaySellItemPanel(this.SellableItem);
			}
			else if (!this.PurchasableItem.IsEmpty)
			{
				PlayerScopeSoundController.Current.PlayUILowTapSound();
				ShopController.Current.DisplayBuyItemPanel(this.PurchasableItem);
			}
		}
	}
}
