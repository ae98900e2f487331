/*
 * Runs the shop window: opening and closing it, switching between the buy and sell pages, and
 * opening the buy and sell detail dialogs. Every page change, opening and dialog close rebuilds
 * the item slots. The old slot objects are destroyed and new ones are made from the slot prefab.
 * The buy page gets one slot per catalogue item with a non-negative buy price, and the sell page
 * one per held item. Opening the window switches the game into menu mode, and closing it returns
 * to in-game mode.
 */
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Player;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Shop
{
	public class ShopController : MonoBehaviour
	{
		#region Singleton
		public static ShopController Current;
		#endregion Singleton

		public GameObject Panel;

		public Text textPanelTitle;

		public Button buttonBuy;

		public Button buttonSell;

		public GameObject panelBuy;

		public GameObject panelSell;

		public Text textNothingToSell;

		public SellItemPanel panelSellItem;

		public BuyItemPanel panelBuyItem;

		public GameObject ShopItemSlotPrefab;

		public int Capacity = 50;

		private List<GameObject> _slots = new List<GameObject>();

		private Pages _currentPage;

		public enum Pages
		{
			Buy,
			Sell
		}

		public List<GameObject> Slots { get { return this._slots; } set { this._slots = value; } }

		public Pages CurrentPage { get { return this._currentPage;} set { this._currentPage = value; } }

		public void Show(bool show)
		{
			GameController.Current.GameMode = show ? GameController.GameModes.MenuOpen : GameController.GameModes.InGame;

			if (show)
			{
				this.RefreshSlots();
			}

			this.Panel.gameObject.SetActive(show);
		}

		/// <summary>
		/// Integer overload for UI events: 0 is Buy and 1 is Sell, following the Pages order.
		/// </summary>
		public void SetPage(int page)
		{
			this.SetPage((Pages)page);
		}

		public void SetPage(Pages page)
		{
			var buyMode = page == Pages.Buy;
			var sellMode = page == Pages.Sell;

			// The button for the page already shown is disabled, so only the other page can be
			// picked.
			this.buttonBuy.interactable = sellMode;
			this.buttonSell.interactable = buyMode;

			this.panelBuy.gameObject.SetActive(buyMode);
			this.panelSell.gameObject.SetActive(sellMode);

			// Set before RefreshSlots, which picks the slot builder from CurrentPage.
			this.CurrentPage = page;

			string title = string.Empty;

			switch (page)
			{
				case Pages.Buy:
					title = LocalizationController.Current.GetValue("text.Buy");
					break;
				case Pages.Sell:
					title = LocalizationController.Current.GetValue("text.Sell");
					break;
				default:
					title = "Unknown";
					Debug.LogErrorFormat("'{0}' is an unknown Pages element.", page);
					break;
			}

			this.textPanelTitle.text = title;

			this.RefreshSlots();
		}

		public void DisplaySellItemPanel(SellableItem item)
		{
			this.panelSellItem.gameObject.SetActive(true);

			this.panelSellItem.GetComponent<SellItemPanel>().SetSellableItem(item);
		}

		/// <summary>
		/// Refreshing by default redraws the counts after a sale or purchase. Start passes false
		/// because SetPage rebuilds right after.
		/// </summary>
		public void HideSellItemPanel(bool refreshSlots = true)
		{
			if (refreshSlots)
			{
				this.RefreshSlots();
			}

			this.panelSellItem.gameObject.SetActive(false);
		}

		public void DisplayBuyItemPanel(PurchasableItem item)
		{
			this.panelBuyItem.gameObject.SetActive(true);

			this.panelBuyItem.GetComponent<BuyItemPanel>().SetPurchasableItem(item);
		}

		public void HideBuyItemPanel(bool refreshSlots = true)
		{
			if (refreshSlots)
			{
				this.RefreshSlots();
			}

			this.panelBuyItem.gameObject.SetActive(false);
		}

		private void Awake()
		{
			Current = this;
		}

		private void Start()
		{
			this.HideSellItemPanel(false);
			this.HideBuyItemPanel(false);
			this.SetPage(Pages.Buy);
		}

		private void RefreshSlots()
		{
			foreach (GameObject slot in this.Slots)
			{
				Destroy(slot.gameObject);
			}

			// Unity's Destroy takes effect at the end of the frame, so the list is cleared here to
			// drop the old entries at once.
			this.Slots.Clear();

			this.textNothingToSell.gameObject.SetActive(false);

			if (this.CurrentPage == Pages.Buy)
			{
				this.BuildSlotsForBuy();
			}
			else if (this.CurrentPage == Pages.Sell)
			{
				this.BuildSlotsForSell();
			}
		}

		private void BuildSlotsForSell()
		{
			var sellableItems = CommerceController.Current.GetAvailableSellableItems();

			if (sellableItems.Count > 0)
			{
				foreach (SellableItem item in sellableItems)
				{
					GameObject prefab = Instantiate(this.ShopItemSlotPrefab);

					if (prefab == null)
					{
						Debug.LogError("Failed to create ShopItemsSlotPrefab.");
						// A failed instantiation stops the build, leaving the slots created so
						// far.
						return;
					}

					prefab.transform.SetParent(this.panelSell.transform);

					prefab.GetComponent<ShopItemSlot>().SetSellableItem(item);

					this.Slots.Add(prefab);
				}
			}
			else
			{
				this.textNothingToSell.gameObject.SetActive(true);
			}
		}

		private void BuildSlotsForBuy()
		{
			foreach (PurchasableItem item in CommerceController.Current.PurchasableItems)
			{
				// Items with a negative buy price stay in the catalogue and can still be sold, but
				// get no buy slot.
				if(item.UnitCostBuy < 0)
				{
					continue;
				}

				GameObject prefab = Instantiate(this.ShopItemSlotPrefab);

				if (prefab == null)
				{
					Debug.LogError("Failed to create ShopItemsSlotPrefab.");
					return;
				}

				prefab.transform.SetParent(this.panelBuy.transform);

				prefab.GetComponent<ShopItemSlot>().SetPurchasableItem(item);

				this.Slots.Add(prefab);
			}
		}
	}
}
