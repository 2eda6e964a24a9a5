using System.Collections.Generic;
using System.Text;

namespace Paratext.Data.UsfmDiff
{
	public partial class DiffToken
	{
		/// <summary>
		/// Splits the text tokens into words, runs of whitespace and single other characters, so a
		/// diff finds changed words rather than changed runs of text. Every token comes back as a
		/// <see cref="NormalizedUsfmToken"/>, so tokens compare equal under Unicode normalization.
		/// </summary>
		private static List<UsfmToken> SplitUsfmTokens(CharacterCategorizer charCat, List<UsfmToken> tokens)
		{
			var result = new List<UsfmToken>(tokens.Count * 4);
			foreach (UsfmToken token in tokens)
			{
				if (token.Type != UsfmTokenType.Text || string.IsNullOrEmpty(token.Text))
				{
					result.Add(new NormalizedUsfmToken(token.Type, token.Marker, token.Text, token.EndMarker, token.Data)
					{
						Attributes = token.Attributes
					});
					continue;
				}

				string text = token.Text;
				var piece = new StringBuilder();
				int kind = -1; // 0 word, 1 whitespace
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					int charKind = char.IsWhiteSpace(c) ? 1 : IsWordForming(charCat, c) || char.IsSurrogate(c) ? 0 : 2;
					if (piece.Length > 0 && (charKind != kind || charKind == 2))
						AddTextToken(result, piece);
					piece.Append(c);
					kind = charKind;
				}
				AddTextToken(result, piece);
			}
			return result;
		}

		private static void AddTextToken(List<UsfmToken> result, StringBuilder piece)
		{
			if (piece.Length == 0)
				return;
			result.Add(new NormalizedUsfmToken(UsfmTokenType.Text, null, piece.ToString(), null));
			piece.Length = 0;
		}
	}
}
