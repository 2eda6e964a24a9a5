using System;
using System.Linq;

namespace Paratext.Data.StudyBible
{
	public abstract class BaseWordComparer
	{
		public abstract bool Compare(string verseWord, string otherWord);

		/// <summary>
		/// Characters outside each word's own include set are dropped before comparing.
		/// customCompare can only add a match: when it returns false, the plain equal-length
		/// comparison still runs.
		/// </summary>
		internal static bool CompareWords(
			string wordA,
			string wordB,
			Func<char, bool> includeCharFromWordA,
			Func<char, bool> includeCharFromWordB,
			Func<char[], char[], bool> customCompare = null)
		{
			if (wordA == wordB) return true;

			var a = wordA.Where(includeCharFromWordA).ToArray();
			var b = wordB.Where(includeCharFromWordB).ToArray();

			if (customCompare != null && customCompare(a, b)) return true;
			if (a.Length != b.Length) return false;

			return !(a.Where((t, i) => t != b[i])).Any();
		}

		private static char[] _alefReplacementChars =
			new[] { 'ا', 'آ', 'أ', 'إ', 'ٱ', 'ٲ', 'ٳ', 'ٵ' };
		private static char[] _setOfArabicCharsWithSomeSpecialMeaning =
			new[] { 'ـ', 'ۤ', 'ٴ', 'ٰ', 'ٌ', 'ٍ', 'َ', 'ً', 'ُ', 'ْ', 'ِ', 'ّ' };

		/// <summary>
		/// True for characters in the block U+0600 to U+06FF.
		/// </summary>
		private static bool IsArabic(char cc) { return (cc & 0xFF00) == 0x600; }

		/// <summary>
		/// Compares two arrays of Arabic characters, taking into account Alef hamza and the
		/// various vowel marks and kashidahs
		/// </summary>
		protected static bool CustomCompare(char[] verseChars, char[] quoteChars)
		{
			if (quoteChars.Length > verseChars.Length) return false; // verse is too short
			var verseIndex = 0;
			for (var i = 0; i < quoteChars.Length; i++, verseIndex++)
			{
				if (verseIndex == verseChars.Length) // verse is too short
					return false;
				char quoteChar = quoteChars[i];
				char charInVerse = verseChars[verseIndex];

				// A non-Arabic character has to match exactly. Arabic characters go on to the alef
				// check.
				if (charInVerse != quoteChar && !IsArabic(quoteChar))
					return false;

				if (quoteChar == 'ا' && _alefReplacementChars.Contains(charInVerse))
				{
					// An alef variant in the verse matches a plain alef; the marks after it are
					// skipped below.
				}
				else if (quoteChar != charInVerse)
				{
					return false;
				}

				// Only marks following a matched character are skipped. A mark at the very start
				// of the verse is never skipped.
				while (verseIndex + 1 < verseChars.Length && _setOfArabicCharsWithSomeSpecialMeaning.Contains(verseChars[verseIndex + 1]))
				{
					verseIndex++;
				}
			}

			return verseIndex == verseChars.Length;
		}
	}
}
