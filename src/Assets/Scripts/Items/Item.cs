/*
 * Serializable record of an item's name, thumbnail, spawn prefab and rarity.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Items
{
	[Serializable]
	public class Item
	{
		public string Name;
		public Sprite Thumbnail;
		public GameObject Prefab;
		public ItemRarityTypes RarityType;
	}
}
