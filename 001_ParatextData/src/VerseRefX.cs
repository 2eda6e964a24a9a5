using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// Extensions for the SIL.Scripture.VerseRef methods where we need to localize Book for use in the UI or messages.
	/// </summary>
	public static class VerseRefX
	{
		/// <summary>
		/// Gets the localized Scripture book ID string (ex. "GEN", "EXO")
		/// </summary>
		public static string LocalizedBook(this VerseRef verseRef)
		{
			return CanonX.BookNumberToLocalizedId(verseRef.BookNum);
		}

		/// <summary>
		/// Gets a localized string description of the VerseRef
		/// </summary>
		public static string ToLocalizedString(this VerseRef verseRef)
		{
			// A default reference gives an empty string rather than a book of zero.
			if (verseRef.IsDefault)
				return "";
			return CanonX.BookNumberToLocalizedId(verseRef.BookNum) + " " +
				verseRef.Chapter + ":" +
				verseRef.Verse;
		}

		#region Update* methods which allow for succinct VerseRef updates

		/// <summary>
		/// Update the book number in an existing instance.
		/// </summary>
		/// <param name="verseRef">The verse ref to update</param>
		/// <param name="newBookNum">Book number to update to.</param>
		/// <returns>The same <paramref name="verseRef"/> that was passed in, but with the updated book number.</returns>
		public static VerseRef UpdateBook(this VerseRef verseRef, int newBookNum)
		{
			// VerseRef is a struct passed by value, so the caller's variable is unchanged; only
			// the returned copy carries the new book.
			verseRef.BookNum = newBookNum;
			return verseRef;
		}

		/// <summary>
		/// Update the chapter number in an existing instance.
		/// </summary>
		/// <param name="verseRef">The verse ref to update</param>
		/// <param name="newChapterNum">Chapter number to update to.</param>
		/// <returns>The same <paramref name="verseRef"/> that was passed in, but with the updated chapter number.</returns>
		public static VerseRef UpdateChapter(this VerseRef verseRef, int newChapterNum)
		{
			// Works on a copy like UpdateBook; use the return value.
			verseRef.ChapterNum = newChapterNum;
			return verseRef;
		}

		/// <summary>
		/// Update the verse number in an existing instance.
		/// NOTE: Since a "verse number" can be a range of verse references due to combined verses,
		/// this method generally requires that the string passed in is an appropriate verse reference
		/// string. However, this method may be used to set any verse string.
		/// </summary>
		/// <param name="verseRef">The verse ref to update</param>
		/// <param name="verse">Verse string to update to.</param>
		/// <returns>The same <paramref name="verseRef"/> that was passed in, but with the updated verse.</returns>
		public static VerseRef UpdateVerse(this VerseRef verseRef, string verse)
		{
			// Works on a copy like UpdateBook; the verse string is set as given, ranges included.
			verseRef.Verse = verse;
			return verseRef;
		}

		/// <summary>
		/// Update the versification in an existing instance.
		/// </summary>
		/// <param name="verseRef">The verse ref to update</param>
		/// <param name="newVersification">New versification to update to.</param>
		/// <returns>The same <paramref name="verseRef"/> that was passed in, but with the updated versification.</returns>
		public static VerseRef UpdateVersification(this VerseRef verseRef, ScrVers newVersification)
		{
			// Works on a copy like UpdateBook; only the versification is changed, the numbers are
			// not remapped.
			verseRef.Versification = newVersification;
			return verseRef;
		}

		#endregion
	}
}
