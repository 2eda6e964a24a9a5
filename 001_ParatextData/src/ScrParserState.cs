using System.Collections.Generic;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A parser state that a caller moves through a token list itself, one token at a time
	/// (<see cref="UpdateState"/>).
	/// </summary>
	public class ScrParserState : UsfmParserState
	{
		private readonly VerseRef startVerseRef;
		private UsfmParser parser;
		private List<UsfmToken> parsedTokens;
		private int nextIndex;

		/// <summary>
		/// A state at the given verse, for the stylesheet of the verse's book.
		/// </summary>
		public ScrParserState(ScrText scrText, VerseRef verseRef)
			: this(scrText, scrText.ScrStylesheet(verseRef.BookNum), verseRef)
		{
		}

		/// <summary>
		/// A state at the given verse, for the given stylesheet.
		/// </summary>
		public ScrParserState(ScrText scrText, ScrStylesheet scrStylesheet, VerseRef verseRef)
			: base(scrText, scrStylesheet, verseRef)
		{
			startVerseRef = VerseRef;
		}

		/// <summary>
		/// Brings the state to after the token at index. Tokens are taken in order; when the list
		/// changes, the index goes back, or restart is set, the state starts again from its first
		/// verse and parses the tokens up to index.
		/// </summary>
		public void UpdateState(List<UsfmToken> tokens, int index, bool restart)
		{
			if (restart || parser == null || !ReferenceEquals(tokens, parsedTokens) || index < nextIndex - 1)
			{
				Stack.Clear();
				VerseRef = startVerseRef;
				VerseOffset = 0;
				NextVerseOffset = 0;
				parser = new UsfmParser(ScrText, ScrStylesheet, tokens, this, null, false);
				parsedTokens = tokens;
				nextIndex = 0;
			}
			else if (index == nextIndex - 1)
			{
				return; // already there
			}

			while (nextIndex <= index && parser.ProcessToken())
				nextIndex++;
		}
	}
}
