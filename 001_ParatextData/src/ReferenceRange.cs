using System;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// The ReferenceRange class represents a range between two references, inclusive.  Note
	/// that the ranges can only span books (entire books).  This class still gets horribly
	/// complicated for ranges that overlap BCV bits of data.
	/// </summary>
	public sealed class ReferenceRange
	{
		private readonly VerseRef startRef;
		private readonly VerseRef endRef;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReferenceRange"/> class.
		/// </summary>
		/// <param name="vRef1">The start of the reference range.</param>
		/// <param name="vRef2">The end of the reference range.</param>
		/// <exception cref="ArgumentNullException"></exception>
		public ReferenceRange(VerseRef vRef1, VerseRef vRef2)
		{
			// A default VerseRef is treated as a missing argument, hence ArgumentNullException.
			if (vRef1.IsDefault)
				throw new ArgumentNullException("vRef1");
			if (vRef2.IsDefault)
				throw new ArgumentNullException("vRef2");
			// Both ends must share a versification for their verses to be compared.
			if (vRef1.Versification != vRef2.Versification)
				throw new ArgumentException("vRef1 and vRef2 references must have the same versification");

			var tempStartRef = new VerseRef();
			var tempEndRef = new VerseRef();

			// Both references are expanded into the individual verses they cover, and the range
			// takes the earliest and latest of these, so argument order does not matter. For
			// example, GEN 1:3-5 with GEN 1:2 gives start 1:2 and end 1:5.
			foreach (VerseRef vref in vRef1.AllVerses(true).Concat(vRef2.AllVerses(true)))
			{
				// A default value marks a bound not yet set.
				if (tempStartRef.IsDefault || vref < tempStartRef)
					tempStartRef = vref;
				if (tempEndRef.IsDefault || vref > tempEndRef)
					tempEndRef = vref;
			}

			startRef = tempStartRef;
			endRef = tempEndRef;
		}

		/// <summary>
		/// Best display of the range in VerseRef instance that has the look and feel of
		/// a normal reference. If ranges go across multiple bookes, just return the
		/// start reference of the range. Otherwise, <see cref="StartRef"/> has an invalid
		/// verse.
		/// </summary>
		public VerseRef BestRange
		{
			get
			{
				// Only a single chapter can be shown as a verse bridge; otherwise the start
				// reference stands for the whole range.
				if (startRef.BookNum != endRef.BookNum || startRef.ChapterNum != endRef.ChapterNum)
					return startRef;
				// For example, start 5:2 and end 5:6 give verse "2-6", and a single verse 5:2
				// gives "2-2".
				return new VerseRef(startRef.Book, startRef.Chapter,
					startRef.VerseNum + "-" + endRef.VerseNum, startRef.Versification);
			}
		}

		/// <summary>
		/// Gets the start of the reference range.
		/// </summary>
		public VerseRef StartRef => startRef;

		/// <summary>
		/// Gets the end of the reference range.
		/// </summary>
		public VerseRef EndRef => endRef;

		/// <summary>
		/// Gets the reference as it should be represented to the user, using localized
		/// book codes.
		/// </summary>
		public string LocalizedString => CreateStringRepresentation(true);

		/// <summary>
		/// Returns a verse reference range that hides redundant chapter and verse information.
		/// For example, "GEN 1", "MAT 23:2 - 24:4", or "LEV 5:2-6". Use this method when you
		/// need a simpler representation of the range and you know that this reference range
		/// is never an entire chapter.
		/// </summary>
		/// <param name="useFullBookName">use short book name or full book name</param>
		/// <returns>Localized string.</returns>
		public string SimplifiedLocalizedString(bool useFullBookName)
		{
			// Only the start book follows useFullBookName; a different end book is always shown
			// with its localized code.
			string bookToShow = useFullBookName ?
				CanonX.BookNumberToName(startRef.BookNum) : VerseRefX.LocalizedBook(startRef);

			if (startRef.BookNum == endRef.BookNum)
			{
				// Reference isn't spanning multiple books.
				if (startRef.ChapterNum == endRef.ChapterNum)
				{
					// Reference isn't spanning multiple chapters.
					if (startRef.Verse == endRef.Verse)
					{
						// Reference is for one verse. E.g.: "Mark 14:1"
						return $"{bookToShow} {startRef.ChapterNum}:{startRef.Verse}";
					}
				}
			}
			if (startRef.BookNum == endRef.BookNum)
			{
				// Reference isn't spanning multiple books.
				if (startRef.ChapterNum == endRef.ChapterNum)
				{
					// Reference isn't spanning multiple chapters.
					if ((startRef.VerseNum == 0 || startRef.VerseNum == 1) &&
						endRef.VerseNum == endRef.LastVerse)
					{
						return $"{bookToShow} {startRef.ChapterNum}";
					}
					// Verse ranges in the same chapter only need to mention the chapter number
					// once. E.g.: "Mark 14:32-37"
					return $"{bookToShow} {startRef.ChapterNum}:{startRef.Verse}-{endRef.Verse}";
				}
			}

			if (startRef.BookNum == endRef.BookNum)
			{
				// Running from chapter 0 or 1, verse 0 or 1, through the last verse of the last
				// chapter counts as the whole book, shown by name alone.
				if ((startRef.ChapterNum == 0 || startRef.ChapterNum == 1) &&
					(startRef.VerseNum == 0 || startRef.VerseNum == 1) &&
					endRef.ChapterNum == endRef.LastChapter && endRef.VerseNum == endRef.LastVerse)
				{
					return bookToShow;
				}

				// Whole chapters across a chapter span drop the verses, for example "LEV 3 - 5".
				if ((startRef.VerseNum == 0 || startRef.VerseNum == 1) &&
					endRef.VerseNum == endRef.LastVerse)
				{
					return $"{bookToShow} {startRef.ChapterNum} - {endRef.ChapterNum}";
				}

				// Verse ranges spanning multiple chapters need to mention both the first chapter and
				// the last chapter E.g.: "Luke 9:33 - 10:2"
				return $"{bookToShow} {startRef.ChapterNum}:{startRef.Verse} - {endRef.ChapterNum}:{endRef.Verse}";
			}

			// Ranges spanning across multiple books. E.g.: "Matt 25:34 - Jude 6"
			return $"{bookToShow} {startRef.ChapterNum}:{startRef.Verse} - "
				+ $"{VerseRefX.LocalizedBook(endRef)} {endRef.ChapterNum}:{endRef.Verse}";
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current
		/// <see cref="ReferenceRange"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents the current
		/// <see cref="ReferenceRange"/>.
		/// </returns>
		public override string ToString()
		{
			return CreateStringRepresentation(false);
		}

		/// <summary>
		/// Creates a string representation of the reference range.
		/// </summary>
		/// <param name="useLocalizedBookCodes">
		/// <c>true</c> to use localized book codes; otherwise, <c>false</c>
		/// </param>
		/// <returns>
		/// A <see cref="System.String"/>
		/// </returns>
		private string CreateStringRepresentation(bool useLocalizedBookCodes)
		{
			// Unlike SimplifiedLocalizedString, this never collapses whole chapters or books into
			// shorter forms. Without localization the standard book codes are used.
			var startBook = useLocalizedBookCodes ? VerseRefX.LocalizedBook(startRef) : startRef.Book;

			if (startRef.BookNum == endRef.BookNum)
			{
				// Reference isn't spanning multiple books.
				if (startRef.ChapterNum == endRef.ChapterNum)
				{
					// Reference isn't spanning multiple chapters.
					if (startRef.Verse == endRef.Verse)
					{
						// Reference is for one verse. E.g.: "Mark 14:1"
						return $"{startBook} {startRef.ChapterNum}:{startRef.Verse}";
					}
				}
			}

			if (startRef.BookNum == endRef.BookNum)
			{
				// Reference isn't spanning multiple books.
				if (startRef.ChapterNum == endRef.ChapterNum)
				{
					// Verse ranges in the same chapter only need to mention the chapter number
					// once. E.g.: "Mark 14:32-37"
					return $"{startBook} {startRef.ChapterNum}:{startRef.Verse}-{endRef.Verse}";
				}
			}

			if (startRef.BookNum == endRef.BookNum)
			{
				// Verse ranges spanning multiple chapters need to mention both the first chapter and
				// the last chapter E.g.: "Luke 9:33 - 10:2"
				return $"{startBook} {startRef.ChapterNum}:{startRef.Verse} - {endRef.ChapterNum}:{endRef.Verse}";
			}

			// Ranges spanning across multiple books. E.g.: "Matt 25:34 - Jude 6"
			var endBook = useLocalizedBookCodes ? VerseRefX.LocalizedBook(endRef) : endRef.Book;
			return $"{startBook} {startRef.ChapterNum}:{startRef.Verse} - "
				+ $"{endBook} {endRef.ChapterNum}:{endRef.Verse}";
		}
	}
}
