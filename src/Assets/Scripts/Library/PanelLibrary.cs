/*
 * A list panel that instantiates a LibraryItemSlot under panelBooks for each added Book, and
 * destroys them all on Close.
 */
using System.Collections.Generic;
using JalleNor.PixCraft.Localization;
using UnityEngine;

namespace JalleNor.PixCraft.Library
{
	public class PanelLibrary : MonoBehaviour {

		public LibraryItemSlot LibraryItemSlotPrefab;

		public GameObject panelBooks;

		private List<LibraryItemSlot> _slots = new List<LibraryItemSlot>();
		
		public List<LibraryItemSlot> Slots
		{
			get { return _slots; }
			set { _slots = value; }
		}

		public void AddBook (Book book)
		{
			var itemSlot = Instantiate(LibraryItemSlotPrefab);

			if (itemSlot == null)
			{
				Debug.LogError("Failed to create Library Item Slot Prefab.");
				return;
			}

			// Each slot is tracked here so that Close can destroy it.
			Slots.Add(itemSlot);

			//Set Parent
			itemSlot.transform.SetParent(panelBooks.transform);

			itemSlot.SetBook (book);
		}

		public void Close()
		{
			foreach (var slot in Slots)
			{
				Destroy(slot.gameObject);
			}
			// The list is cleared after the objects are destroyed, so the next opening starts
			// empty instead of reusing destroyed slots.
			Slots.Clear();
		}
	}
}
