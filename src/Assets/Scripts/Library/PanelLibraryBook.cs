/*
 * A panel for one book: Show stores the book, sets the localized title, activates the panel and
 * plays the book-open sound; Close resets to Book.Empty and hides the panel.
 */
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Player;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Library
{
	public class PanelLibraryBook : MonoBehaviour {

		public Text textTitle;
		public Text textBookContent;

		public Scrollbar scrollVertical;

		private Book _book = Book.Empty;
		public Book Book
		{
			get { return _book; }
			set { _book = value; }
		}

		public void Show  (Book book)
		{
			Book = book;
			textTitle.text = LocalizationController.Current.GetValue(book.NameKey);
			gameObject.SetActive(true);

			PlayerScopeSoundController.Current.PlayUIBookOpenSound();
		}
		
		public void Close ()
		{
			Book = Book.Empty;
			gameObject.SetActive(false);
		}
	}
}
