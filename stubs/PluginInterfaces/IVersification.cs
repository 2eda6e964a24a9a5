// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A versification: the books' chapters and verses.
	/// </summary>
	public interface IVersification
	{
		/// <summary>The standard type, or the type a customized versification is based on.</summary>
		StandardScrVersType Type { get; }

		/// <summary>Whether this is a customized standard versification.</summary>
		bool IsCustomized { get; }

		/// <summary>The last chapter of a book.</summary>
		int GetLastChapter(int bookNum);

		/// <summary>The last verse of a chapter.</summary>
		int GetLastVerse(int bookNum, int chapterNum);

		/// <summary>A reference in this versification; null if not valid.</summary>
		IVerseRef CreateReference(int bookNum, int chapterNum, int verseNum);

		/// <summary>A reference parsed in this versification; null if not valid.</summary>
		IVerseRef CreateReference(string refStr);

		/// <summary>The reference changed to this versification.</summary>
		IVerseRef ChangeVersification(IVerseRef verseRef);

		/// <summary>Whether the verse is excluded.</summary>
		bool IsExcluded(int bbbcccvvv);
	}
}
