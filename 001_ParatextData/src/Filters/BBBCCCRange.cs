using System;
using System.Collections.Generic;
using System.Diagnostics;
using Paratext.Data.ProjectProgress;
using SIL.Scripture;

namespace Paratext.Data.Filters
{
	/// <summary>
	/// A range of BBBCCC values.
	/// </summary>
	sealed class BBBCCCRange
	{
		/// <summary>
		/// Both bounds are BBBCCCVVV values with verse 0 and are inclusive; the callers compare
		/// them with the BBBCCCVVV value of verse 0 of a reference's chapter.
		/// </summary>
		public readonly int Start;
		public readonly int End;

		public BBBCCCRange(int start, int end)
		{
			Start = start;
			End = end;
		}

		/// <summary>
		/// Indicates whether this instance is equal to another.  This is useful for unit tests.
		/// </summary>
		public override bool Equals(object obj)
		{
			BBBCCCRange other = obj as BBBCCCRange;
			return other != null && other.Start == Start && other.End == End;
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		public override int GetHashCode()
		{
			// XOR makes swapped bounds hash alike; Equals still tells them apart.
			return Start ^ End;
		}

		/// <summary>
		/// Converts to a string.
		/// </summary>
		public override string ToString()
		{
			VerseRef vref = new VerseRef(Start);
			VerseRef vref2 = new VerseRef(End);
			return vref + " - " + vref2;
		}

		/// <summary>
		/// Creates the ranges from a book portion.
		/// </summary>
		internal static IEnumerable<BBBCCCRange> CreateRangesFromPortion(BookPriority bookPortion)
		{
			// Chapter 0 through 998 covers the introduction and any chapter past the expected
			// count.
			if (bookPortion.AllChaptersSelected)
			{
				// Since mysterious verses sometimes appear beyond the number of verses expected,
				// we go to the end of the book to make sure they are caught.
				yield return new BBBCCCRange(VerseRef.GetBBBCCCVVV(bookPortion.BookNum, 0, 0),
					VerseRef.GetBBBCCCVVV(bookPortion.BookNum, 998, 0));
			}
			else
			{
				// Split by comma and dash to make a list of ranges
				string[] ranges = bookPortion.SelectedChapters.Split(new[] { ',' });
				foreach (string range in ranges)
				{
					// For "3-5" the parts are 3 and 5, and "7" alone gives a range of chapter 7 to
					// 7.
					string[] parts = range.Split(new[] { '-' });

					// See if we can get the first number from the chapter range part of the string
					int start;
					// A part that is not a number is skipped with a warning, so the other ranges
					// still apply.
					if (!int.TryParse(parts[0], out start))
					{
						Trace.TraceWarning("Chapter parsing failed on: {0} Bad value = {1}", bookPortion.SelectedChapters, range);
						continue;
					}

					// Construct the range bbbccc based on all the chapters in the range
					int first = VerseRef.GetBBBCCCVVV(bookPortion.BookNum, start, 0);
					// The end part is parsed with no check, so a bad value after the dash throws
					// instead of being skipped.
					int last = VerseRef.GetBBBCCCVVV(bookPortion.BookNum, parts.Length == 2 ? int.Parse(parts[1]) : start, 0);

					yield return new BBBCCCRange(first, last);
				}
			}
		}
	}
}
