/*
 * Runs the in-game library. LibraryController fills PanelLibrary with one slot per configured Book
 * when it is shown and clears it when hidden, and it tracks which Book is open. A Book is a struct
 * that carries its own book panel, so opening or closing a book is delegated to that panel when
 * one is set.
 */
using System.Collections.Generic;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Library
{
	[System.Serializable]
	public struct Book
	{
		public string Name;
		public string NameKey;
		public PanelLibraryBook panelLibraryBook;
		public Sprite Thumbnail;

		public void Show ()
		{
			if (panelLibraryBook != null)
			{
				panelLibraryBook.Show(this);
			}
		}
		
		public void Close ()
		{
			if (panelLibraryBook != null)
			{
				panelLibraryBook.Close();
			}
		}

		static Book CreateEmpty()
		{
			return new Book
			{
				Name = "Blank Library Book",
				Thumbnail = null,
                panelLibraryBook = null
			};
		}
		
		/// <summary>
		/// A sentinel with no panel, so Show and Close on it do nothing; it stands for "no book
		/// open".
		/// </summary>
		public static readonly Book Empty = CreateEmpty();
	}
	
	public class LibraryController : MonoBehaviour {

		public static LibraryController Current;

		public PanelLibrary panelLibrary;
		
		private Book _currentlyShowingBook = Book.Empty;
		public Book CurrentlyShowingBook
		{
			get { return _currentlyShowingBook; }
			set { _currentlyShowingBook = value; }
		}
		
		public List<Book> Books;

		public void Show(bool show)
		{
			panelLibrary.gameObject.SetActive(show);
			if (show)
			{
				SetupLibrary();
			}
			else
			{
				panelLibrary.Close();
			}
		}
		
		public void CloseLibraryBookPanel()
		{
			// The current book's panel is closed before the reset, because Book.Empty has no panel
			// that could close it later.
			CurrentlyShowingBook.Close();
			CurrentlyShowingBook = Book.Empty;
		}
		
		public void ShowLibraryBook(Book book)
		{
			CurrentlyShowingBook = book;
			CurrentlyShowingBook.Show();
            Advertising.AnalyticsController.Current.LibraryBookOpened(book);
		}
		
		/// <summary>
		/// Registers the singleton and starts with no book open; on the initial Empty book the
		/// Close call does nothing.
		/// </summary>
		void Awake ()
		{
			Current = this;
			
			CloseLibraryBookPanel();
		}

		private void SetupLibrary()
		{
			foreach (var book in Books)
			{
				panelLibrary.AddBook(book);
			}
		}
	}
}
