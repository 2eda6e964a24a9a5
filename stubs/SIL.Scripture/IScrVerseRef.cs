// Stand-in for the SIL.Scripture library (IScrVerseRef), written from what the callers in 001/002 use.
namespace SIL.Scripture
{
	/// <summary>
	/// A Scripture reference by book, chapter and verse.
	/// </summary>
	public interface IScrVerseRef
	{
		/// <summary>Gets the three-letter book id.</summary>
		string Book { get; }

		/// <summary>Gets the chapter as text.</summary>
		string Chapter { get; }

		/// <summary>Gets the verse as text (it may be a bridge, sequence or have a segment).</summary>
		string Verse { get; }

		/// <summary>Gets the book number.</summary>
		int BookNum { get; }

		/// <summary>Gets the chapter number.</summary>
		int ChapterNum { get; }

		/// <summary>Gets the (first) verse number.</summary>
		int VerseNum { get; }
	}
}
