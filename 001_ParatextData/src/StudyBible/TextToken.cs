using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Paratext.Data.StudyBible
{
	/// <summary> Structure of text token information.</summary>
	public class TextToken
	{
		public string Text;

		public int Offset;
	}

	/// <summary> Tokenize the input text into tokens which represent End of Sentence (ES) delimiters or other.</summary>
	public class TextTokenizer
	{
		private string _text;

		/// <summary>Initializes a new instance of the TextTokenizer class.</summary>
		/// <param name="text">The text to tokenize.</param>
		public TextTokenizer(string text)
		{
			_text = text;
		}

		/// <summary>Return token boundaries and text.</summary>
		/// <returns>A list of TextType tokens representing the boundaries and text of the original text.</returns>
		public IEnumerable<TextToken> GetTokens()
		{
			var textTokenString = new StringBuilder();
			for (int i = 0; i < _text.Length; i++)
			{
				var currentChar = _text[i];
				// '\0' stands in for a missing prior character at index 0, so the '*' test fails
				// there.
				var priorChar = i > 0 ? _text[i - 1] : '\0';

				if (currentChar == '-' || Char.IsWhiteSpace(currentChar))
				{
					if (textTokenString.Length != 0)
					{
						yield return new TextToken
						{
							Offset = i - textTokenString.Length,
							Text = textTokenString.ToString(),
						};
					}
					textTokenString.Clear();
					yield return new TextToken
					{
						Offset = i,
						Text = currentChar.ToString(CultureInfo.InvariantCulture),
					};
				}
				else if (currentChar == '\\' || (priorChar == '*') ||
					((textTokenString.Length > 0) && (textTokenString[0] == '\\') && Char.IsPunctuation(currentChar) &&
					currentChar != '*'))
				{
					if (textTokenString.Length != 0)
					{
						yield return new TextToken
						{
							Offset = i - textTokenString.Length,
							Text = textTokenString.ToString(),
						};
					}
					textTokenString.Clear();
					textTokenString.Append(currentChar);
				}
				else
				{
					textTokenString.Append(currentChar);
				}
			}

			// provide last token, if needed
			if (textTokenString.Length != 0)
			{
				yield return new TextToken
				{
					Offset = _text.Length - textTokenString.Length,
					Text = textTokenString.ToString(),
				};
			}
		}
	}
}
