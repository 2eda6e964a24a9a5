using SIL.Scripture;
using System.Collections.Generic;
using SIL.PlatformUtilities;

namespace Paratext.Data
{
	/// <summary>
	/// Utility methods for BookSet class to implement set functions
	/// </summary>
	public static class BookSetUtils
	{
		/// <summary>
		/// Return the intersection of bookset and otherBookSet (intersection means in both sets)
		/// </summary>
		public static BookSet Intersection(this BookSet bookSet, BookSet otherBookSet)
		{
			// The result keeps only books selected in both sets. Neither input is modified.
			BookSet ret = new BookSet();
			foreach (int bookNum in bookSet.SelectedBookNumbers)
				if (otherBookSet.IsSelected(bookNum))
					ret.Add(bookNum);
			return ret;
		}

		/// <summary>
		/// Return the union of bookset and otherbookset (union means in either set)
		/// </summary>
		public static BookSet Union(this BookSet bookset, BookSet otherBookSet)
		{
			// The result starts as a copy of the first set so that the caller's set is left
			// untouched.
			BookSet ret = new BookSet(bookset);
			foreach (int bookNum in otherBookSet.SelectedBookNumbers)
				ret.Add(bookNum);
			return ret;
		}

		/// <summary>
		/// Return the bookset minus otherbookset
		/// </summary>
		public static BookSet Except(this BookSet bookset,
			BookSet otherBookSet)
		{
			// Books in the other set that are absent here are removed with no effect. The result
			// is a new set, so the input stays unchanged.
			BookSet ret = new BookSet(bookset);
			foreach (int bookNum in otherBookSet.SelectedBookNumbers)
				ret.Remove(bookNum);
			return ret;
		}
	}
}
