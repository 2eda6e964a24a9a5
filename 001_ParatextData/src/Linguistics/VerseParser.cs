using System.Text.RegularExpressions;
using PtxUtils;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Splits verse text into word positions using the project's word pattern.
	/// </summary>
	public class VerseParser
	{
		readonly Regex wordRegex;

		public VerseParser(ScrText scrText) : this(scrText.CharacterCategorizer)
		{
		}

		public VerseParser(CharacterCategorizer cc)
		{
			wordRegex = new Regex(cc.WordRegex, RegexOptions.Compiled);
		}

		/// <summary>
		/// Parses the String that is passed in into Words.
		/// </summary>
		/// <param name="text">Text to parse.</param>
		/// <returns>StringRange[]: words parsed from text.</returns>
		public StringRange[] ParseWords(string text)
		{
			// Ranges keep match order and refer to offsets in the given text; no matches gives an
			// empty array.
			var wordMatches = wordRegex.Matches(text);
			var words = new StringRange[wordMatches.Count];
			var wNum = 0;
			foreach (Match match in wordMatches)
				words[wNum++] = new StringRange(match.Index, match.Length);
			return words;
		}
	}
}
