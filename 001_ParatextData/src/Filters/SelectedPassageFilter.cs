using System.Collections.Generic;
using Paratext.Data.ProjectProgress;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// A struct used for representing which chapter of a book to include
	/// </summary>
	public struct SelectedChapter
	{
		public readonly int BookNum;
		public readonly int ChapterNum;

		public SelectedChapter(int bookNum, int chapterNum)
		{
			BookNum = bookNum;
			ChapterNum = chapterNum;
		}
	}

	/// <summary>
	/// Provides a filter which accepts only verse refs which match the selected chapters as specified
	/// in a list of book priorities (i.e., verses from a Translation Priority). Ignores verse info
	/// in the BookPriority entries
	/// </summary>
	public sealed class SelectedPassageFilter
	{
		/// <summary>
		/// Holds an entry for each book containing a (possibly empty) list of chapter numbers to include.
		/// An empty list indicates the entire book is included.
		/// </summary>
		private Dictionary<int, List<int>> bookChapters = new Dictionary<int, List<int>>();

		public SelectedPassageFilter(List<BookPriority> bookPriorities)
		{
			// Loop through all book priorities; updating our book/chapter dictionary
			foreach (BookPriority priority in bookPriorities)
			{
				// Get this book's chapter list or create one if there isn't one there already
				List<int> thisBookChaps;
				// Several priorities can name the same book, so their chapters are merged into one
				// list.
				if (!bookChapters.TryGetValue(priority.BookNum, out thisBookChaps))
				{
					thisBookChaps = new List<int>();
					bookChapters[priority.BookNum] = thisBookChaps;
				}
				else if (thisBookChaps.Count == 0)
					continue;

				// If this entry is for the entire book, clear out the chapter list and move on to
				// the next priority/book
				if (priority.AllChaptersSelected)
				{
					// An empty list means the whole book, and later chapter entries for that book
					// are skipped.
					thisBookChaps.Clear();
					continue;
				}

				// Add the selected chapters for this book and sort the list (shouldn't be
				// necessary, but the old code sorted them, so it doesn't hurt).
				thisBookChaps.AddRange(priority.GetChapterList(-1));
				// The list must stay sorted because Accept uses BinarySearch, which needs sorted
				// input.
				thisBookChaps.Sort();
			}
		}

		/// <summary>
		/// Accepts verse refs which are in all chapters for a book if the book is present in the
		/// map, or which are in the specified chapters of a book (if the list doesn't specify all
		/// which it above failed)
		/// </summary>
		public bool Accept(VerseRef vref)
		{
			// See if we have a chapter list for this book
			List<int> chapList;
			// It's in the passage if we aren't specifying it, there's no need to check chapters,
			// or the chapter is in the list
			return bookChapters.TryGetValue(vref.BookNum, out chapList) &&
				(chapList.Count == 0 || chapList.BinarySearch(vref.ChapterNum) >= 0);
		}
	}
}
