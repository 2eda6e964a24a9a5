namespace Paratext.Data
{
	/// <summary>
	/// A lock on the text of one chapter (chapter 0: the whole book).
	/// </summary>
	public interface ITextLock
	{
		/// <summary>
		/// The locked book.
		/// </summary>
		int BookNum { get; }

		/// <summary>
		/// The locked chapter, 0 for the whole book.
		/// </summary>
		int ChapterNum { get; }
	}
}
