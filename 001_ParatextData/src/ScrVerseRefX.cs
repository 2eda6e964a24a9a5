using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// Extensions for IScrVerse methods
	/// </summary>
	public static class ScrVerseRefX
	{
		/// <summary>
		/// Get byte-encoded verse reference (BBBCCCVVV)
		/// </summary>
		public static int ToBCV(this IScrVerseRef scrVerse)
		{
			// Packs book, chapter and verse as BBBCCCVVV, so book 1, chapter 2, verse 3 gives
			// 1002003.
			return VerseRef.GetBBBCCCVVV(scrVerse.BookNum, scrVerse.ChapterNum, scrVerse.VerseNum);

		}

		public static bool IsValid(this IScrVerseRef scrVerse, ScrVers versification)
		{
			// A VerseRef keeps its own versification; any other reference is checked against the
			// given versification.
			return scrVerse is VerseRef verseRef ?
				verseRef.Valid :
				new VerseRef(scrVerse.Book, scrVerse.Chapter, scrVerse.Verse, versification).Valid;
		}

		/// <summary>
		/// Converts <see cref="IScrVerseRef"/> to to VerseRef, assumes English versification for <see cref="IScrVerseRef"/>
		/// </summary>
		public static VerseRef ToVerseRef(this IScrVerseRef scrVerse)
		{

			// Non-VerseRef references are given English versification.
			return scrVerse is VerseRef verseRef ?
				verseRef :
				new VerseRef(scrVerse.Book, scrVerse.Chapter, scrVerse.Verse, ScrVers.English);
		}

		/// <summary>
		/// Gets a localized string description of the ScrVerseRef
		/// </summary>
		public static string ToLocalizedString(this IScrVerseRef scrVerse)
		{
			return (scrVerse is VerseRef verseRef) ?
				verseRef.ToLocalizedString() :
				scrVerse.ToVerseRef().ToLocalizedString();
		}



	}
}
