// Stand-in for the UnicodeHelper library (not available here): only the members this project calls, written from its callers.
using System.Globalization;
using System.Text;

namespace UnicodeHelper
{
	/// <summary>
	/// Finds the direction of a text.
	/// </summary>
	public static class TextDirectionExtensions
	{
		/// <summary>
		/// The direction of the first strongly directional character: a letter, or a left-to-right
		/// or right-to-left mark, embedding or override. Letters of the right-to-left blocks
		/// (Hebrew, Arabic, Syriac, Thaana, NKo and the others from U+0590 to U+08FF, their
		/// presentation forms, and the historic right-to-left scripts) are right to left; every other
		/// letter is left to right. Digits, punctuation and marks don't decide.
		/// </summary>
		public static TextDirection DetermineDirection(this string text)
		{
			if (string.IsNullOrEmpty(text))
				return TextDirection.Undetermined;
			foreach (Rune rune in text.EnumerateRunes())
			{
				int cp = rune.Value;
				switch (cp)
				{
					case 0x200E: // LEFT-TO-RIGHT MARK
					case 0x202A: // LEFT-TO-RIGHT EMBEDDING
					case 0x202D: // LEFT-TO-RIGHT OVERRIDE
						return TextDirection.LeftToRight;
					case 0x200F: // RIGHT-TO-LEFT MARK
					case 0x061C: // ARABIC LETTER MARK
					case 0x202B: // RIGHT-TO-LEFT EMBEDDING
					case 0x202E: // RIGHT-TO-LEFT OVERRIDE
						return TextDirection.RightToLeft;
				}
				switch (Rune.GetUnicodeCategory(rune))
				{
					case UnicodeCategory.UppercaseLetter:
					case UnicodeCategory.LowercaseLetter:
					case UnicodeCategory.TitlecaseLetter:
					case UnicodeCategory.ModifierLetter:
					case UnicodeCategory.OtherLetter:
						return IsRightToLeftBlock(cp) ? TextDirection.RightToLeft : TextDirection.LeftToRight;
				}
			}
			return TextDirection.Undetermined;
		}

		private static bool IsRightToLeftBlock(int cp)
		{
			return (cp >= 0x0590 && cp <= 0x08FF)     // Hebrew .. Arabic Extended-A
				|| (cp >= 0xFB1D && cp <= 0xFDFF)     // Hebrew and Arabic presentation forms A
				|| (cp >= 0xFE70 && cp <= 0xFEFF)     // Arabic presentation forms B
				|| (cp >= 0x10800 && cp <= 0x10FFF)   // Cypriot .. historic right-to-left scripts
				|| (cp >= 0x1E800 && cp <= 0x1EFFF);  // Mende Kikakui, Adlam, Arabic mathematical letters
		}
	}
}
