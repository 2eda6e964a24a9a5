/*
 * Matches a word from verse text against a word from an imported quote. Whitespace, punctuation
 * and each side's own ignore set are stripped first, and then an Arabic-aware match is tried
 * before the plain character-by-character check.
 */
using System.Collections.Generic;
using System.Linq;

namespace Paratext.Data.StudyBible
{
	public class ImportQuoteWordComparer : BaseWordComparer
	{
		private readonly IEnumerable<char> _ignoreInQuote;
		private readonly IEnumerable<char> _ignoreInText;

		public ImportQuoteWordComparer(char[] ignoreInQuote, char[] ignoreInText)
		{
			// A null array becomes empty here, so the filters below never need a null check.
			_ignoreInQuote = ignoreInQuote ?? Enumerable.Empty<char>();
			_ignoreInText = ignoreInText ?? Enumerable.Empty<char>();
		}

		public override bool Compare(string verseWord, string otherWord)
		{
			if (verseWord == otherWord) return true;

			var includeCharFromWordA = new System.Func<char, bool>(c =>
				!char.IsWhiteSpace(c) && !char.IsPunctuation(c) && !_ignoreInText.Contains(c));
			var includeCharFromWordB = new System.Func<char, bool>(c =>
				!char.IsWhiteSpace(c) && !char.IsPunctuation(c) && !_ignoreInQuote.Contains(c));

			// The filtered verse characters go first, matching CustomCompare's verse-then-quote
			// order, and that check runs before the length test.
			return CompareWords(verseWord, otherWord,
				includeCharFromWordA, includeCharFromWordB,
				CustomCompare);
		}
	}
}
