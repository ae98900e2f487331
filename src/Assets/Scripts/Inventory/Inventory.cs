/*
 * Builds and queries the player's inventory as lists of InventoryItem grouped by
 * InventoryItemTypes. Start creates an empty list for each enum value, then fills the block,
 * terrain item, mining material and item lists from their controllers and calls Load on each
 * entry. Mining material and item amounts are then read from the player's persistent properties.
 * Lookups match an entry by type and exact name, and the increase and decrease methods go through
 * InventoryItem.IncreaseAmount, which clamps and saves the amount. Until Start has run, Items is
 * empty, so queries find nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.BlockPack;
using JalleNor.PixCraft.Farming;
using JalleNor.PixCraft.Inventory.Types;
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Mining;
using JalleNor.PixCraft.World.TerrainItems;
using UnityEngine;

namespace JalleNor.PixCraft.Inventory
{
    public class Inventory : MonoBehaviour
    {
        public static Inventory Current;
        /// <summary>
        /// After Start this holds one key for every InventoryItemTypes value; within each list,
        /// entries are identified by Name.
        /// </summary>
        public Dictionary<InventoryItemTypes, List<InventoryItem>> Items = new Dictionary<InventoryItemTypes, List<InventoryItem>>();

        public Int32 GetItemAmount(InventoryItemTypes type, String name)
        {
            if (!Items.ContainsKey(type))
            {
                return 0;
            }

            // SingleOrDefault throws if two entries of the same type share this name, so names
            // must be unique within each list.
            var item = Items[type].Where(i => i.Name == name).SingleOrDefault();
            // For a class, default(InventoryItem) is null, so this is the not-found test.
            if (item == default(InventoryItem))
            {
                return 0;
            }

            return item.Amount;
        }

        /// <summary>
        /// A missing type returns false without logging, while a missing name logs an error. For
        /// example, a Limited item with Amount 2 and minimumAmount 3 gives false.
        /// </summary>
        public Boolean CanUseItem(InventoryItemTypes type, String name, Int32 minimumAmount = 1)
        {
            if (!Items.ContainsKey(type))
            {
                return false;
            }

            var item = Items[type].Where(i => i.Name == name).SingleOrDefault();
            if (item == default(InventoryItem))
            {
                Debug.LogErrorFormat("Failed to find item type '{0}' of type '{1}'", name, type);
                return false;
            }

            // Because && binds tighter than ||, this reads as Unlimited, or Limited with enough
            // stock; any other policy gives false.
            return item.UsagePolicy == InventoryItemUsagePolicies.Unlimited ||
                item.UsagePolicy == InventoryItemUsagePolicies.Limited && item.Amount >= minimumAmount;
        }

        /// <summary>
        /// Passes a negated amount to IncreaseAmount, which stops at zero: an amount of 2 decreased
        /// by 5 ends at 0, not -3.
        /// </summary>
        public void DecreaseItemAmount(InventoryItemTypes type, String name, Int32 amount = 1)
        {
            IncreaseItemAmount(type, name, -amount);
        }

        /// <summary>
        /// Returns without logging when the type has no list; a missing name is logged.
        /// </summary>
        public void IncreaseItemAmount(InventoryItemTypes type, String name, Int32 amount = 1)
        {
            if (!Items.ContainsKey(type))
            {
                return;
            }

            var item = Items[type].Where(i => i.Name == name).SingleOrDefault();
            if (item == default(InventoryItem))
            {
                Debug.LogErrorFormat("Failed to find item type '{0}' of type '{1}'", name, type);
                return;
            }

            item.IncreaseAmount(amount);
        }

        /// <summary>
        /// Only mining materials and items are refreshed from the persistent properties; any other
        /// type is ignored.
        /// </summary>
        public void UpdateInventoryAmounts(InventoryItemTypes type)
        {
            if (type == InventoryItemTypes.MiningMaterial)
            {
                UpdateMiningMaterialAmounts();
            }
            else if (type == InventoryItemTypes.Item)
            {
                UpdateItemAmounts();
            }
        }

        public Int32 GetLatestInventoryItemAmount(InventoryItem inventoryItem)
        {
            // This indexes Items without a ContainsKey check, so it throws KeyNotFoundException
            // for a type whose list has not been created. Returning -1 for a missing name keeps
            // that case apart from a real amount of 0.
            var item = Items[inventoryItem.InventoryItemType].Where(i => i.Name == inventoryItem.Name).SingleOrDefault();

            if (item == default(InventoryItem))
            {
                Debug.LogErrorFormat("Failed to find item type '{0}' of type '{1}'", inventoryItem.Name, inventoryItem.InventoryItemType);
                return -1;
            }

            return item.Amount;
        }

        private void Awake()
        {
            Current = this;
        }

        private void Start()
        {
            // The keys must exist before the Add methods below run, because those methods index
            // Items directly.
            var itemTypes = (InventoryItemTypes[])Enum.GetValues(typeof(InventoryItemTypes));
            foreach (var itemType in itemTypes)
            {
                if (!Items.ContainsKey(itemType))
                {
                    Items.Add(itemType, new List<InventoryItem>());
                }
            }

            AddBlocksToInventory();
            AddTerrainItemsToInventory();

            AddMiningMaterialsToInventory();

            AddItemsToInventory();
        }

        private void AddItemsToInventory()
        {
            for (var i = 0; i < ItemsController.Current.Items.Count; i++)
            {
                // Each entry stores its index into ItemsController.Current.Items, and Load is
                // called before the entry is added.
                var itemType = new InventoryItemTypeItem() { ItemControllerIndex = i };
                itemType.Load();

                Items[InventoryItemTypes.Item].Add(itemType);
            }

            UpdateItemAmounts();
        }

        private void UpdateItemAmounts()
        {
            foreach (InventoryItem inventoryItem in Items[InventoryItemTypes.Item])
            {
                var amount = 0;
                // The amount is overwritten only when the persistent store reports a value;
                // otherwise the entry keeps its current amount.
                if (PlayerController.Current.PersistentPlayerProperties.GetInventoryItemAmount(inventoryItem, ref amount))
                {
                    inventoryItem.Amount = amount;
                }
            }
        }

        private void AddMiningMaterialsToInventory()
        {
            // Adds one entry for every MiningMaterialTypes value.
            var materialTypes = (MiningMaterialTypes[]) Enum.GetValues(typeof(MiningMaterialTypes));
            foreach (var materialType in materialTypes)
            {
                var invType = new InventoryItemTypeMiningMaterial() { MiningMaterialType = materialType };
                invType.Load();

                Items[InventoryItemTypes.MiningMaterial].Add(invType);
            }

            UpdateMiningMaterialAmounts();
        }

        private void UpdateMiningMaterialAmounts()
        {
            foreach (InventoryItem inventoryItem in Items[InventoryItemTypes.MiningMaterial])
            {
                var amount = 0;
                if (PlayerController.Current.PersistentPlayerProperties.GetInventoryItemAmount(inventoryItem, ref amount))
                {
                    inventoryItem.Amount = amount;
                }
            }
        }

        private void AddTerrainItemsToInventory()
        {
            var terrainItemTypes = (TerrainItemTypes[]) Enum.GetValues(typeof(TerrainItemTypes));
            foreach (var terrainItemType in terrainItemTypes)
            {
                if (terrainItemType == TerrainItemTypes.None)
                {
                    continue;
                }

                var terrainItem = TerrainItemController.Current.GetTerrainItemByType(terrainItemType);
                // Terrain items that are not user-buildable are skipped before an entry is
                // created.
                if (!terrainItem.IsUserBuildable)
                {
                    continue;
                }

                var invType = new InventoryItemTypeTerrainItem() { TerrainItemType = terrainItemType };
                invType.Load();

                // Tree-category items are loaded but never added to the list.
                if (terrainItem.TerrainItemCategory != TerrainItemCategories.Tree)
                {
                    Items[InventoryItemTypes.TerrainItem].Add(invType);
                }
            }
        }

        /// <summary>
        /// Adds one block entry for every detail in every collection of every pack, each keyed by
        /// its (pack, collection, detail) indices. Block amounts are not read from the persistent
        /// properties here.
        /// </summary>
        private void AddBlocksToInventory()
        {
            // PACK
            for (var pack = 0; pack < BlockPackController.Current.Packs.Count; pack++)
            {
                var blockPack = BlockPackController.Current.Packs[pack];

                // COLLECTION
                for (var col = 0; col < blockPack.Collections.Count; col++)
                {
                    var blockCollection = blockPack.Collections[col];

                    // DETAIL
                    for (var det = 0; det < blockCollection.Details.Count; det++)
                    {
                        var blockKeyDetail = BlockPackController.Current.CreateBlockKey(pack, col, det);

                        var invType = new InventoryItemTypeBlock() { BlockKey = blockKeyDetail };
                        invType.Load();

                        Items[InventoryItemTypes.Block].Add(invType);
                    }
                }
            }
        }
    }
}
