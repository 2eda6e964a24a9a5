/*
 * Holds one verse's reference and the USFM tokens that belong to it, starting at its verse or
 * chapter marker; Usfm joins them back into text and ToVerseUsfm pairs that text with a cloned
 * reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SIL.Scripture;

namespace Paratext.Data
{
	public sealed class VerseTokens
	{
		public readonly VerseRef VerseRef;
		public readonly List<UsfmToken> Tokens;
		public bool IncludeNewLinesInUsfm;

		public VerseTokens(VerseRef verseRef)
		{
			VerseRef = verseRef;
			Tokens = new List<UsfmToken>();
		}

		public VerseTokens(VerseRef verseRef, IEnumerable<UsfmToken> tokens)
		{
			VerseRef = verseRef;
			Tokens = new List<UsfmToken>(tokens);
		}

		public string Usfm
		{
			get
			{
				var sb = new StringBuilder();
				foreach (UsfmToken token in Tokens)
					sb.Append(token.ToUsfm(IncludeNewLinesInUsfm, true));

				return sb.ToString();
			}
		}

		public VerseUsfm ToVerseUsfm()
		{
			return new VerseUsfm(VerseRef.Clone(), Usfm);
		}
		
		/// <summary>
		/// Keeps only the leading tokens whose running USFM length, counted without newlines, stays
		/// within maxLength: lengths 5, 4, 6 with maxLength 10 give totals 5, 9, 15, so tokens from
		/// index 2 on go.
		/// </summary>
		public void TrimLength(int maxLength)
		{
			int length = 0;
			int i;
			for (i = 0; i < Tokens.Count; i++)
			{
				length += Tokens[i].ToUsfm(false, true).Length;
				if(length > maxLength)
					break;
			}
			Tokens.RemoveRange(i, Tokens.Count - i);
		}

		public override string ToString()
		{
			return VerseRef + " - Tokens";
		}

		public override int GetHashCode()
		{
			return VerseRef.GetHashCode();
		}

		/// <summary>
		/// Needs matching references and equal tokens in the same order.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is VerseTokens)
			{
				if ((obj as VerseTokens).VerseRef.Equals(VerseRef))
				{
					return (obj as VerseTokens).Tokens.SequenceEqual(Tokens);
				}
			}
			return false;
		}
	}
}
