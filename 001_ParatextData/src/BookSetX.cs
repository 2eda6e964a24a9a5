using System.Collections.Generic;
using System.Linq;
using PtxUtils;
using SIL.Scripture;
using System.Runtime.CompilerServices;
using NetLoc;

namespace Paratext.Data
{
	public static class BookSetX
	{
		public static string AllBooksMessage
		{
			// Kept out of inlining so the localization tooling sees this lookup within its own
			// getter.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return Localizer.Str("SILScriptureExtensions_2", "All Books"); }
		}

		public static string Summary(this BookSet books, BookSet availableBooks = null)
		{
			string none = "*" + Localizer.Str("SILScriptureExtensions_3", "none") + "*";
			if (books == null)
				return none;
			int count = 0;
			string firstName = "";
			string lastName = "";
			// If every available book is in the set, "All Books" is returned; an empty available
			// set also matches when books is non-empty.
			if (books.Count > 0 && availableBooks != null && availableBooks.Intersect(books).Count == availableBooks.Count)
				return AllBooksMessage;
			foreach (var bookNum in books.SelectedBookNumbers)
			{
				// With an available set given, books outside it are not counted or named.
				if (availableBooks == null || availableBooks.IsSelected(bookNum))
				{
					var bookName = CanonX.BookNumberToName(bookNum);
					if (firstName == "")
						firstName = bookName;
					lastName = bookName;
					count++;
				}
			}
			switch (count)
			{
				case 0:
					return none;
				case 1:
					return firstName;
				case 2:
					return firstName + ", " + lastName;
			}
			// Three or more books show only the first and last, as "Genesis, ..., Deuteronomy".
			return firstName + ", ..., " + lastName;
		}

		public static IEnumerable<string> SelectedBookNames(this BookSet books)
		{
			foreach (var bookNum in books.SelectedBookNumbers)
				yield return CanonX.BookNumberToName(bookNum);
		}

		/// <summary>
        /// Perform three part merge on the book sets. All books from both 
        /// parent and mine lists must be in 'theirs' list. In other words, theirs is a superset
        /// </summary>
        /// <param name="parent">parent book set</param>
        /// <param name="mine">our book set</param>
        /// <param name="theirs">their book set</param>
        /// <returns>merged book sets</returns>
        public static BookSet PerformThreeWayMerge(BookSet parent, BookSet mine, BookSet theirs)
        {
	        List<int> parentSelected = parent.SelectedBookNumbers.ToList();
	        List<int> mineSelected = mine.SelectedBookNumbers.ToList();
	        List<int> theirsSelected = theirs.SelectedBookNumbers.ToList();
	        // On a conflict the item from theirs is kept.
	        List<int> mergedBooks = MergeUtils.MergeLists(mineSelected, theirsSelected, parentSelected, i => i, (m, t, p) => t);

            // now construct the merged book set
            BookSet mergedBookSet = new BookSet(mergedBooks);

            return mergedBookSet;
        }

	}
}
