using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnicodeHelper;

namespace Paratext.Data
{
	/// <summary>
	/// Tells which characters of a language form words and which are punctuation, by their
	/// Unicode categories.
	/// </summary>
	public class CharacterCategorizer
	{
		/// <summary>
		/// The text in lower case.
		/// </summary>
		public string ToLower(string text)
		{
			return text.ToLowerInvariant();
		}

		/// <summary>
		/// True for punctuation (Unicode categories P*).
		/// </summary>
		public bool IsPunctuation(char c)
		{
			return char.IsPunctuation(c);
		}

		/// <summary>
		/// True for a letter; with <paramref name="includeMarks"/> also for a combining mark
		/// (a diacritic). Digits are not word-forming.
		/// </summary>
		public bool IsWordFormingCharacter(UCodepoint c, bool includeMarks)
		{
			UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(c.Value);
			if (category <= UnicodeCategory.OtherLetter)
				return true;
			return includeMarks && category >= UnicodeCategory.NonSpacingMark && category <= UnicodeCategory.EnclosingMark;
		}

		/// <summary>
		/// True for a character that is a word by itself: a Han ideograph.
		/// </summary>
		public static bool IsSingleCharacterWord(UCodepoint c)
		{
			int v = c.Value;
			return (v >= 0x3400 && v <= 0x4DBF) || (v >= 0x4E00 && v <= 0x9FFF) || (v >= 0xF900 && v <= 0xFAFF) ||
				(v >= 0x20000 && v <= 0x3134F);
		}

		/// <summary>
		/// True for a combining mark (a diacritic).
		/// </summary>
		public bool IsDiacritic(UCodepoint c)
		{
			return PtxUtils.StringUtils.IsUnicodeDiacritic(c);
		}

		/// <summary>
		/// In a search pattern, stands for any part of a word.
		/// </summary>
		public const string WildcardString = "*";

		/// <summary>
		/// In a search pattern, stands for any number of whole words.
		/// </summary>
		public const string WildcardMultipleWordsString = "**";

		/// <summary>
		/// Regular expression of a word: a run of word-forming characters (letters and marks).
		/// </summary>
		public string WordRegex => "[\\p{L}\\p{Mn}\\p{Mc}]+";

		/// <summary>
		/// Regular expression of what separates two words: a run of characters that form no word.
		/// </summary>
		public string WordBreakRegex => "[^\\p{L}\\p{Mn}\\p{Mc}]+";

		/// <summary>
		/// Regular expression of characters that form words only inside a word; empty, since
		/// words are told by Unicode categories alone.
		/// </summary>
		public string WordMedialRegex => "";

		/// <summary>
		/// The words of a text: the parts between white space and punctuation. With
		/// <paramref name="includeWildcards"/>, the wildcard "*" counts as part of a word (so "*"
		/// and "**" stay words of a search pattern), and so does "/", which joins alternatives.
		/// </summary>
		public IEnumerable<string> SplitWords(string text, bool includeWildcards)
		{
			var word = new StringBuilder();
			foreach (char c in text)
			{
				if (char.IsLetter(c) || char.IsDigit(c) || IsWordFormingCharacter(c, true) ||
					(includeWildcards && (c == WildcardString[0] || c == '/')))
				{
					word.Append(c);
					continue;
				}
				if (word.Length > 0)
					yield return word.ToString();
				word.Clear();
			}
			if (word.Length > 0)
				yield return word.ToString();
		}

		/// <summary>
		/// A regular expression that matches the text whatever the case of its letters.
		/// </summary>
		public string CreateCaseInsensitiveRegex(string text)
		{
			var regex = new StringBuilder();
			foreach (char c in text)
			{
				char lower = char.ToLowerInvariant(c);
				char upper = char.ToUpperInvariant(c);
				if (lower == upper)
					regex.Append(Regex.Escape(c.ToString()));
				else
					regex.Append('[').Append(lower).Append(upper).Append(']');
			}
			return regex.ToString();
		}

		/// <summary>
		/// The words of a text, each with the punctuation and spaces that follow it (up to the next
		/// word) and its offset in the text. Text before the first word comes as an item with an
		/// empty word at offset 0. A word is made of letters and digits, with
		/// <paramref name="includeMarks"/> also combining marks, and with
		/// <paramref name="includeWildcards"/> also "*" and "/" (as in <see cref="SplitWords"/>).
		/// </summary>
		public IEnumerable<WordAndPunct> WordAndPuncts(string text, bool includeMarks, bool includeWildcards)
		{
			int i = 0;
			while (i < text.Length)
			{
				int wordStart = i;
				while (i < text.Length && IsWordChar(text[i], includeMarks, includeWildcards))
					i++;
				int punctStart = i;
				while (i < text.Length && !IsWordChar(text[i], includeMarks, includeWildcards))
					i++;
				yield return new WordAndPunct(text.Substring(wordStart, punctStart - wordStart),
					text.Substring(punctStart, i - punctStart), wordStart);
			}
		}

		private bool IsWordChar(char c, bool includeMarks, bool includeWildcards)
		{
			return char.IsLetterOrDigit(c) || IsWordFormingCharacter(c, includeMarks) ||
				(includeWildcards && (c == WildcardString[0] || c == '/'));
		}

		/// <summary>
		/// Where the words of a text are: the start and the length of each run of word-forming
		/// characters (see <see cref="WordRegex"/>), in order.
		/// </summary>
		public IEnumerable<(int Offset, int WordLength)> FindWords(string text)
		{
			foreach (Match match in Regex.Matches(text, WordRegex))
				yield return (match.Index, match.Length);
		}
	}
}
