/*
 * A UI slot that shows one Book's thumbnail and localized name, and opens that book through
 * LibraryController.Current when clicked.
 */
using JalleNor.PixCraft.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Library
{
	public class LibraryItemSlot : MonoBehaviour 
	{
		public Image Thumbnail;
		public Text textName;

		public Book Book;

		public void SetBook (Book book)
		{
			Thumbnail.sprite = book.Thumbnail;
			// The label comes from NameKey through localization, not from Name.
			textName.text = LocalizationController.Current.GetValue(book.NameKey);
			this.Book = book;
		}
		
		public void OnClick ()
		{
			LibraryController.Current.ShowLibraryBook(this.Book);
		}
	}
}
