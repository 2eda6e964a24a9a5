/*
 * Compares words through CompareWords with one filter for both, so whitespace and punctuation
 * characters are left out.
 */
using System;

namespace Paratext.Data.StudyBible
{
	public class WordComparerIgnoringPunctuation : BaseWordComparer
	{
		public override bool Compare(string verseWord, string otherWord)
		{
			Func<char, bool> includeChar = c => !char.IsWhiteSpace(c) && !char.IsPunctuation(c);
			return CompareWords(verseWord, otherWord, includeChar, includeChar);
		}
	}
}
