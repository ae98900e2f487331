/*
 * Holds the shop's item catalogue and carries out buy and sell transactions against the player's
 * persistent coins and inventory. It reports each completed transaction to analytics. The sell
 * list is built from the catalogue by asking the inventory how many of each item the player holds.
 * Awake publishes the instance as Current, which ShopController and SellItemPanel call through.
 */
using JalleNor.PixCraft.Advertising;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Inventory;
using JalleNor.PixCraft.Player;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.Shop
{
	public class CommerceController : MonoBehaviour
	{
		public static CommerceController Current;

		public List<PurchasableItem> PurchasableItems;

		public List<SellableItem> GetAvailableSellableItems()
		{
			List<SellableItem> items = new List<SellableItem>();

			foreach (PurchasableItem potentialItem in PurchasableItems)
			{
				int numberOfItems = 0;

				// The amount comes back through the ref argument. Only items held at least once
				// are offered, with MaximumUnits set to that count.
				PlayerController.Current.PersistentPlayerProperties.GetInventoryItemAmount(potentialItem, ref numberOfItems);

				if (numberOfItems > 0)
				{
					items.Add(new SellableItem(potentialItem, numberOfItems));
				}
			}

			return items;
		}

		public int GetTotalCoinsForTransaction(int unitPrice, int numberOfUnits)
		{
			// For example, a unit price of 5 for 3 units gives 15. In the premium version every
			// total is 0, so buying costs nothing and selling earns nothing.
			return GameController.Current.IsPremiumVersion ? 0 : unitPrice * numberOfUnits;
		}

		public bool PerformPurchase(PurchasableItem item, int numberOfUnits)
		{
			int totalCoins = this.GetTotalCoinsForTransaction(item.UnitCostBuy, numberOfUnits);

			if (totalCoins > PlayerController.Current.PersistentPlayerProperties.Coins)
			{
				return false;
			}

			if (!PlayerController.Current.PersistentPlayerProperties.SubtractCoins(totalCoins))
			{
				return false;
			}

			PlayerController.Current.PersistentPlayerProperties.AddInventoryItems(item, numberOfUnits);

			AnalyticsController.Current.PurchaseMade(item, numberOfUnits);

			return true;
		}

		public bool PerformSale(SellableItem item, int numberOfUnits)
		{
			if (numberOfUnits > item.MaximumUnits)
			{
				return false;
			}

			if (!PlayerController.Current.PersistentPlayerProperties.SubtractInventoryItems(item, numberOfUnits))
			{
				return false;
			}

			int totalCoins = this.GetTotalCoinsForTransaction(item.UnitCost, numberOfUnits);

			PlayerController.Current.PersistentPlayerProperties.AddCoins(totalCoins);

			AnalyticsController.Current.SaleMade(item, numberOfUnits);

			return true;
		}

		private void Awake()
		{
			Current = this;
		}
	}
}
