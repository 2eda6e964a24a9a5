using System.Globalization;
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
	}
}
