/*
 * Read-only snapshot of a catalogue item for the sell page, priced at the item's sell price. It is
 * capped at the number of units the player held when it was built. Empty, made through the private
 * constructor, marks slots and panels holding no sellable item, and IsEmpty compares against it by
 * name, ignoring case.
 */
using System;
using JalleNor.PixCraft.Inventory;
using UnityEngine;

namespace JalleNor.PixCraft.Shop
{
	public struct SellableItem
	{
		public readonly string Name;

		public readonly InventoryItemTypes InventoryItemType;

		public readonly int UnitCost;

		public readonly int MaximumUnits;

		public readonly Sprite Thumbnail;

		public SellableItem(PurchasableItem item, int maximumUnits)
		{
			this.Name = item.Name;
			this.UnitCost = item.UnitCostSell;
			this.Thumbnail = item.Thumbnail;
			this.MaximumUnits = maximumUnits;
			this.InventoryItemType = item.InventoryItemType;
		}

		private SellableItem(string name, int unitCost, int maximumUnits, Sprite thumbnail, InventoryItemTypes inventoryItemType)
		{
			this.Name = name;
			this.UnitCost = unitCost;
			this.MaximumUnits = maximumUnits;
			this.Thumbnail = thumbnail;
			this.InventoryItemType = inventoryItemType;
		}

		public bool IsEmpty => string.Equals(this.Name, Empty.Name, StringComparison.OrdinalIgnoreCase);

		public static SellableItem CreateEmpty()
		{
			return new SellableItem(string.Empty, 0, 0, null, InventoryItemTypes.Any);
		}

		public static SellableItem Empty = CreateEmpty();
	}
}
