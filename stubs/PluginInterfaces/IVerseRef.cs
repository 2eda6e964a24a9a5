// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;
using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A Scripture reference.
	/// </summary>
	public interface IVerseRef : IEquatable<IVerseRef>, IComparable<IVerseRef>
	{
		/// <summary>The book as a 3-letter code.</summary>
		string BookCode { get; }

		/// <summary>The book number.</summary>
		int BookNum { get; }

		/// <summary>The chapter number.</summary>
		int ChapterNum { get; }

		/// <summary>The verse number.</summary>
		int VerseNum { get; }

		/// <summary>Book, chapter and verse as one number.</summary>
		int BBBCCCVVV { get; }

		/// <summary>The versification.</summary>
		IVersification Versification { get; }

		/// <summary>Whether the reference stands for more than one verse.</summary>
		bool RepresentsMultipleVerses { get; }

		/// <summary>All verses the reference stands for.</summary>
		IReadOnlyList<IVerseRef> AllVerses { get; }

		/// <summary>The reference in another versification.</summary>
		IVerseRef ChangeVersification(IVersification newVersification);

		/// <summary>The previous verse with text in the project; null if none.</summary>
		IVerseRef GetPreviousVerse(IProject project);

		/// <summary>The next verse with text in the project; null if none.</summary>
		IVerseRef GetNextVerse(IProject project);

		/// <summary>The last verse of the previous chapter in the project; null if none.</summary>
		IVerseRef GetPreviousChapter(IProject project);

		/// <summary>The first verse of the next chapter in the project; null if none.</summary>
		IVerseRef GetNextChapter(IProject project);

		/// <summary>The last verse of the previous book in the project; null if none.</summary>
		IVerseRef GetPreviousBook(IProject project);

		/// <summary>The first verse of the next book in the project; null if none.</summary>
		IVerseRef GetNextBook(IProject project);
	}
}
