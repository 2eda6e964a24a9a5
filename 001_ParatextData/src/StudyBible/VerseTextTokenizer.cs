/*
 * Splits verse text into words, each holding its start offset, a Word without punctuation and a
 * RawText that keeps it. GetWords walks the text once, building the current word until a separator
 * or single-character word ends it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnicodeHelper;

namespace Paratext.Data.StudyBible
{
	public class WordToken
	{
		public int Offset;
		public string Word;
		public string RawText;
	}

	public class VerseTextTokenizer
	{
		private readonly CharacterCategorizer _characterCategorizer;
		private string _verseText;
		private readonly char[] _hypens;

		public VerseTextTokenizer(CharacterCategorizer characterCategorizer, string verseText, char[] hypens)
		{
			_characterCategorizer = characterCategorizer;
			_verseText = verseText;
			_hypens = hypens;
		}

		public IEnumerable<WordToken> GetWords()
		{
			var word = new StringBuilder();
			var rawWord = new StringBuilder();
			for (var i = 0; i < _verseText.Length; i++)
			{
				var c = _verseText[i];
				// Hyphens, whitespace, U+FEFF and '|' end a word and belong to none; e.g. "Hi,
				// there" yields Offset 0, Word "Hi", RawText "Hi," at the space at index 3.
				if (_hypens.Contains(c) || char.IsWhiteSpace(c) || c == '\uFEFF' || c == '|')
				{
					if (rawWord.Length != 0)
						yield return CreateWordToken(i, rawWord, word);
					rawWord.Clear();
					word.Clear();
				}
				else if (CharacterCategorizer.IsSingleCharacterWord(c))
				{
					if (rawWord.Length != 0)
						yield return CreateWordToken(i, rawWord, word);
					rawWord.Clear();
					word.Clear();
					yield return new WordToken { Offset = i, Word = c.ToString(), RawText = c.ToString() };
				}
				else if (_characterCategorizer.IsPunctuation(c))
				{
					rawWord.Append(c);
				}
				else
				{
					rawWord.Append(c);
					word.Append(c);
				}
			}
			if (rawWord.Length != 0)
			{
				// No separator follows the last word, so its offset is counted back from the
				// text's length.
				yield return new WordToken { Offset = _verseText.Length - rawWord.Length, Word = word.ToString(), RawText = rawWord.ToString() };
			}
		}

		private static WordToken CreateWordToken(int i, StringBuilder rawWord, StringBuilder word)
		{
			// Raw characters are contiguous and end just before i, so subtracting their count
			// gives the word's start.
			return new WordToken { Offset = i - rawWord.Length, Word = word.ToString(), RawText = rawWord.ToString() };
		}
	}
}
