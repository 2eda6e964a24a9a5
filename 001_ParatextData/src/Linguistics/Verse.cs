namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// A verse of a corpus: its reference (as text, in English versification), its text and where
	/// its words are in the text.
	/// </summary>
	public class Verse
	{
		/// <summary>
		/// Creates the verse.
		/// </summary>
		internal Verse(int seqId, string verseRef, string text, StringRange[] wordRanges)
		{
			SeqId = seqId;
			VerseRef = verseRef;
			Text = text;
			WordRanges = wordRanges;
		}

		/// <summary>
		/// Position of the verse in its corpus.
		/// </summary>
		internal int SeqId { get; }

		/// <summary>
		/// The reference, such as "GEN 1:1".
		/// </summary>
		public string VerseRef { get; }

		/// <summary>
		/// The text of the verse.
		/// </summary>
		public string Text { get; }

		/// <summary>
		/// The words of the text, in order.
		/// </summary>
		public StringRange[] WordRanges { get; }
	}
}
