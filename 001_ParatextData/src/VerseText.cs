/*
 * Pairs a verse reference with that verse's plain text, which ScrParser assembles from text
 * tokens.
 */
using SIL.Scripture;

namespace Paratext.Data
{
	public sealed class VerseText
	{
		public readonly VerseRef VerseRef;
		public readonly string Text;

		internal VerseText(VerseRef verseRef, string text)
		{
			VerseRef = verseRef;
			Text = text;
		}

		public override string ToString()
		{
			return VerseRef + " - " + Text;
		}
	}
}
