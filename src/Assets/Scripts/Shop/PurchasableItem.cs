/*
 * Catalogue entry for an item the shop offers, with separate buy and sell prices. [Serializable]
 * lets Unity edit and save it in CommerceController's inspector list.
 */
using JalleNor.PixCraft.Inventory;
using System;
using UnityEngine;

namespace JalleNor.PixCraft.Shop
{
	[Serializable]
	public struct PurchasableItem
	{
		public string Name;

		/// <summary>
		/// A negative value keeps the item off the buy page.
		/// </summary>
		public int UnitCostBuy;

		public int UnitCostSell;

		public Sprite Thumbnail;

		public InventoryItemTypes InventoryItemType;

		public PurchasableItem(string name, int unitCostBuy, int unitCostSell, Sprite thumbnail, InventoryItemTypes type)
		{
			this.Name = name;
			this.UnitCostBuy = unitCostBuy;
			this.UnitCostSell = unitCostSell;
			this.Thumbnail = thumbnail;
			this.InventoryItemType = type;
		}

		/// <summary>
		/// Any item whose name matches Empty's, ignoring case, reads as empty.
		/// </summary>
		public bool IsEmpty => string.Equals(this.Name, Empty.Name, StringComparison.OrdinalIgnoreCase);

		public static PurchasableItem CreateEmpty()
		{
			return new PurchasableItem(string.Empty, 0, 0, null, InventoryItemTypes.Any);
		}

		public static PurchasableItem Empty = CreateEmpty();
	}
}
