using System.Collections.Generic;
using System.Linq;
using JalleNor.PixCraft.Items.Destruction;
using JalleNor.PixCraft.Items.Doors;
using JalleNor.PixCraft.Items.Mapping;
using JalleNor.PixCraft.Items.StandardItems;
using JalleNor.PixCraft.Items.TreasureChests;
using UnityEngine;

namespace JalleNor.PixCraft.Items
{
    /// <summary>
    /// Holds every item of the game (set in the scene) and finds the activatable part of a placed item.
    /// </summary>
    public class ItemsController : MonoBehaviour
    {
        public static ItemsController Current;

        /// <summary>
        /// All the items of the game; an inventory item refers to one by its index.
        /// </summary>
        public List<Item> Items = new List<Item>();

        /// <summary>
        /// The item of the given name, or null if there is none.
        /// </summary>
        public Item GetItem(string name)
        {
            return Items.FirstOrDefault(item => item.Name == name);
        }

        /// <summary>
        /// All the items of the given rarity.
        /// </summary>
        public List<Item> GetItemsByRarityType(ItemRarityTypes rarityType)
        {
            return Items.Where(item => item.RarityType == rarityType).ToList();
        }

        /// <summary>
        /// A random item of the given rarity, or null if no item has it.
        /// </summary>
        public Item GetRandomItem(ItemRarityTypes rarityType)
        {
            List<Item> items = GetItemsByRarityType(rarityType);
            return items.Count == 0 ? null : items[Random.Range(0, items.Count)];
        }

        /// <summary>
        /// The component that activates the given placed item, picked by its item type; null if it has none.
        /// </summary>
        public IActivatableItem GetActivatableObject(ItemController item)
        {
            if (item == null)
            {
                return null;
            }

            switch (item.Type)
            {
                case ItemTypes.Dynomite: return item.GetComponent<Dynomite>();
                case ItemTypes.MapMarker: return item.GetComponent<MapMarker>();
                case ItemTypes.StandardItem: return item.GetComponent<StandardItem>();
                case ItemTypes.TreasureChest: return item.GetComponent<TreasureChest>();
                case ItemTypes.StandardDoor: return item.GetComponent<StandardDoor>();
                case ItemTypes.AnimationOnOff: return item.GetComponent<AnimationOnOff>();
                default: return null;
            }
        }

        private void Awake()
        {
            Current = this;
        }
    }
}
