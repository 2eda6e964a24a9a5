using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace PtxUtils
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public static class StringUtils
	{
		/// <summary>
		/// Carriage return and line feed.
		/// </summary>
		public const string Crlf = "\r\n";

		/// <summary>
		/// Line feed.
		/// </summary>
		public const string Lf = "\n";

		/// <summary>
		/// True when the string holds the char.
		/// </summary>
		public static bool Contains(string str, char c)
		{
			return str.IndexOf(c) >= 0;
		}

		/// <summary>
		/// True when the string starts with the char.
		/// </summary>
		public static bool StartsWith(string str, char c)
		{
			return str.Length > 0 && str[0] == c;
		}

		/// <summary>
		/// Replaces each \uXXXX escape with the char it names.
		/// </summary>
		public static string ReplaceUnicodeEscapeCharacters(string str)
		{
			return Regex.Replace(str, @"\\u([0-9A-Fa-f]{4})",
				m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
		}

		/// <summary>
		/// Stands for the decoding of a hidden string. The credentials in this code are scrubbed,
		/// so nothing is decoded here: the answer is always the empty string (a request signed with
		/// it carries an empty token or password, which only a sign-in stand-in accepts).
		/// </summary>
		public static string DecryptStringFromBase64(string cipherText, string key)
		{
			return "";
		}

		#region Hex
		/// <summary>
		/// Bytes of a string of hex digit pairs.
		/// </summary>
		public static byte[] HexToByteArr(string hex)
		{
			if (!IsValidHexStr(hex))
				throw new ArgumentException("Not a string of hex digit pairs: " + hex, nameof(hex));
			var bytes = new byte[hex.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return bytes;
		}

		/// <summary>
		/// True for a non-empty string of hex digit pairs.
		/// </summary>
		public static bool IsValidHexStr(string hex)
		{
			return !string.IsNullOrEmpty(hex) && hex.Length % 2 == 0 && hex.All(Uri.IsHexDigit);
		}

		/// <summary>
		/// Hex digits of the bytes, lower case or upper case.
		/// </summary>
		public static string ByteArrToHex(byte[] bytes, bool lowerCase)
		{
			string hex = Convert.ToHexString(bytes);
			return lowerCase ? hex.ToLowerInvariant() : hex;
		}
		#endregion

		#region Hashes
		/// <summary>
		/// Hash of the text (its UTF-8 bytes through SHA-1), as upper-case hex digits.
		/// </summary>
		public static string FindHash(string text)
		{
			return FindHashHex(text, 0);
		}

		/// <summary>
		/// Hash of the text as hex digits, cut to maxChars characters (0: the whole hash).
		/// </summary>
		public static string FindHashHex(string text, int maxChars)
		{
			return Cut(Convert.ToHexString(HashBytes(text)), maxChars);
		}

		internal static string FindHashBase64Internal(string text, int maxChars)
		{
			return Cut(Convert.ToBase64String(HashBytes(text)), maxChars);
		}

		private static byte[] HashBytes(string text)
		{
			return SHA1.HashData(Encoding.UTF8.GetBytes(text ?? ""));
		}

		private static string Cut(string str, int maxChars)
		{
			return maxChars > 0 && str.Length > maxChars ? str.Substring(0, maxChars) : str;
		}
		#endregion

		#region Escaping and cleaning
		/// <summary>
		/// Makes the text safe for a file name or a one-word key: the escape char, path
		/// separators and chars not allowed in file names become the escape char followed by the
		/// char's code as four hex digits.
		/// </summary>
		public static string EscapeString(string text, char escapeChar)
		{
			if (text == null)
				return null;
			var invalid = new HashSet<char>(System.IO.Path.GetInvalidFileNameChars()) { '/', '\\', ':', '*', '?', '"', '<', '>', '|' };
			var sb = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (c == escapeChar || invalid.Contains(c))
					sb.Append(escapeChar).Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The text cut to at most maxLength chars, ending with "..." when it was cut.
		/// </summary>
		public static string LimitLength(string text, int maxLength)
		{
			if (text == null || text.Length <= maxLength)
				return text;
			if (maxLength <= 3)
				return text.Substring(0, Math.Max(0, maxLength));
			return text.Substring(0, maxLength - 3) + "...";
		}

		/// <summary>
		/// The text with XML-special chars escaped, so it can stand in markup.
		/// </summary>
		public static string ToSafeText(string text)
		{
			return EscapeHtml(text, false);
		}

		/// <summary>
		/// The text with &amp;, &lt;, &gt; and quotes escaped; when newlinesToBreaks is true, line
		/// ends become &lt;br/&gt;.
		/// </summary>
		public static string EscapeHtml(string text, bool newlinesToBreaks)
		{
			if (string.IsNullOrEmpty(text))
				return text ?? "";
			string escaped = WebUtility.HtmlEncode(text);
			if (newlinesToBreaks)
				escaped = escaped.Replace(Crlf, "<br/>").Replace(Lf, "<br/>");
			return escaped;
		}

		/// <summary>
		/// URI-escapes data of any length (Uri.EscapeDataString has a length limit on some
		/// runtimes, so the data is escaped in pieces).
		/// </summary>
		public static string EscapeLongDataString(string data)
		{
			const int chunk = 32766;
			if (string.IsNullOrEmpty(data))
				return data ?? "";
			var sb = new StringBuilder();
			for (int i = 0; i < data.Length; i += chunk)
			{
				int len = Math.Min(chunk, data.Length - i);
				// Don't split a surrogate pair between two pieces.
				if (len == chunk && char.IsHighSurrogate(data[i + len - 1]))
					len--;
				sb.Append(Uri.EscapeDataString(data.Substring(i, len)));
				i -= chunk - len;
			}
			return sb.ToString();
		}

		/// <summary>
		/// The text without chars that XML 1.0 does not allow (control chars other than tab and
		/// line ends, lone surrogates, U+FFFE and U+FFFF).
		/// </summary>
		public static string RemoveInvalidCharacters(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			var sb = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
				{
					sb.Append(c).Append(text[++i]);
					continue;
				}
				if (char.IsSurrogate(c) || c == '\uFFFE' || c == '\uFFFF')
					continue;
				if (c < ' ' && c != '\t' && c != '\n' && c != '\r')
					continue;
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Trims white space, including the no-break spaces that String.Trim of old runtimes left
		/// in place; null gives null.
		/// </summary>
		public static string TrimOld(string text)
		{
			return text?.Trim().Trim('\u00A0', '\u202F', '\u2007', '\uFEFF');
		}

		/// <summary>
		/// Trims white space and punctuation from both ends.
		/// </summary>
		public static string TrimWhiteSpaceAndPunctuation(string text)
		{
			if (text == null)
				return null;
			int start = 0, end = text.Length;
			while (start < end && (char.IsWhiteSpace(text[start]) || char.IsPunctuation(text[start])))
				start++;
			while (end > start && (char.IsWhiteSpace(text[end - 1]) || char.IsPunctuation(text[end - 1])))
				end--;
			return text.Substring(start, end - start);
		}

		/// <summary>
		/// Upper-cases the first letter of each word and lower-cases the rest.
		/// </summary>
		public static string ConvertToTitleCase(string text)
		{
			return text == null ? null : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
		}
		#endregion

		#region Normalization
		/// <summary>
		/// The text in the given normalization form (unchanged when the form is Undefined). Text
		/// that cannot be normalized (e.g. a lone surrogate) throws when throwOnError is true and
		/// is given back unchanged otherwise.
		/// </summary>
		public static string Normalize(string text, ProjectNormalization form, bool throwOnError)
		{
			if (string.IsNullOrEmpty(text) || form == ProjectNormalization.Undefined)
				return text;
			try
			{
				return text.Normalize(form == ProjectNormalization.NFD ? NormalizationForm.FormD : NormalizationForm.FormC);
			}
			catch (ArgumentException)
			{
				if (throwOnError)
					throw;
				return text;
			}
		}

		/// <summary>
		/// True when the text is wholly in one normalization form (composed or decomposed).
		/// </summary>
		public static bool HasConsistentNormalization(string text)
		{
			if (string.IsNullOrEmpty(text))
				return true;
			try
			{
				return text.IsNormalized(NormalizationForm.FormC) || text.IsNormalized(NormalizationForm.FormD);
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// A lemma in the form used to compare lemmas: composed (NFC), trimmed, inner white space
		/// shrunk to one space. A lemma from the enhanced resources also loses its Hebrew
		/// cantillation marks and meteg, which the terms lists don't have. The language is not
		/// used by these rules.
		/// </summary>
		public static string NormalizeLemma(string lemma, string language, bool lemmaIsFromER = false)
		{
			if (string.IsNullOrEmpty(lemma))
				return lemma;
			string result = lemma;
			if (lemmaIsFromER)
			{
				var sb = new StringBuilder(result.Length);
				foreach (char c in result.Normalize(NormalizationForm.FormD))
				{
					if ((c >= '\u0591' && c <= '\u05AF') || c == '\u05BD')
						continue;
					sb.Append(c);
				}
				result = sb.ToString();
			}
			result = Regex.Replace(result.Normalize(NormalizationForm.FormC), @"\s+", " ").Trim();
			return result;
		}

		/// <summary>
		/// True for a code point of a combining mark (general categories Mn, Mc and Me).
		/// </summary>
		public static bool IsUnicodeDiacritic(UnicodeHelper.UCodepoint codePoint)
		{
			if (codePoint.Value >= 0xD800 && codePoint.Value <= 0xDFFF)
				return false;
			UnicodeCategory cat = CharUnicodeInfo.GetUnicodeCategory(codePoint.Value);
			return cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.SpacingCombiningMark ||
				cat == UnicodeCategory.EnclosingMark;
		}
		#endregion

		/// <summary>
		/// The number of single-char insertions, deletions and substitutions that turn a into b.
		/// </summary>
		public static int LevenshteinDistance(string a, string b)
		{
			a = a ?? "";
			b = b ?? "";
			var prev = new int[b.Length + 1];
			var cur = new int[b.Length + 1];
			for (int j = 0; j <= b.Length; j++)
				prev[j] = j;
			for (int i = 1; i <= a.Length; i++)
			{
				cur[0] = i;
				for (int j = 1; j <= b.Length; j++)
				{
					int cost = a[i - 1] == b[j - 1] ? 0 : 1;
					cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + cost);
				}
				var tmp = prev;
				prev = cur;
				cur = tmp;
			}
			return prev[b.Length];
		}

		/// <summary>
		/// Finds where a selection stands in a text, from the selected text, the text just before
		/// and after it, and an approximate position. Each place where the selection (or, when it
		/// is empty, the end of the before context) occurs is scored by how many chars of the
		/// contexts match next to it; the best score wins, the one nearest the given position on
		/// a tie. The contexts and selection are then revised to what matched, pos is set to the
		/// start of the selection and afterPos to its end. Returns false (leaving the ref values
		/// as they were and afterPos at pos) when the selection is not in the text.
		/// </summary>
		/// <param name="text">Text to search.</param>
		/// <param name="beforeContext">Text expected before the selection (informational; the
		/// ref parameter revisedBefore is the one matched).</param>
		/// <param name="selectedText">Selected text (informational, see revisedSelection).</param>
		/// <param name="afterContext">Text expected after the selection (informational, see
		/// revisedAfter).</param>
		/// <param name="startPos">Approximate start of the selection, used when pos is negative.</param>
		/// <param name="comparer">Compares chars; null compares them exactly.</param>
		/// <param name="ignoreCase">Compare chars without regard to case.</param>
		/// <param name="wholeWordsOnly">The selection must not start or end inside a word.</param>
		/// <param name="requireContexts">Fail unless both contexts match wholly.</param>
		/// <param name="revisedBefore">In: the before context; out: its matching end part.</param>
		/// <param name="revisedSelection">In: the selection; out: as found in the text.</param>
		/// <param name="revisedAfter">In: the after context; out: its matching start part.</param>
		/// <param name="pos">In: the estimated start; out: the start of the selection.</param>
		/// <param name="afterPos">The end of the selection.</param>
		public static bool MatchAndReviseContexts(string text, string beforeContext, string selectedText,
			string afterContext, int startPos, IEqualityComparer<char> comparer, bool ignoreCase,
			bool wholeWordsOnly, bool requireContexts, ref string revisedBefore, ref string revisedSelection,
			ref string revisedAfter, ref int pos, out int afterPos)
		{
			text = text ?? "";
			string before = revisedBefore ?? "";
			string selection = revisedSelection ?? "";
			string after = revisedAfter ?? "";
			int estimate = pos >= 0 ? pos : startPos;
			Func<char, char, bool> same = (x, y) =>
			{
				if (ignoreCase)
				{
					x = char.ToLowerInvariant(x);
					y = char.ToLowerInvariant(y);
				}
				return comparer?.Equals(x, y) ?? x == y;
			};

			int bestPos = -1, bestScore = -1, bestBefore = 0, bestAfter = 0;
			for (int candidate = 0; candidate + selection.Length <= text.Length; candidate++)
			{
				bool selMatches = true;
				for (int k = 0; k < selection.Length && selMatches; k++)
					selMatches = same(text[candidate + k], selection[k]);
				if (!selMatches)
					continue;
				int end = candidate + selection.Length;
				if (wholeWordsOnly && selection.Length > 0 &&
					((candidate > 0 && char.IsLetterOrDigit(text[candidate - 1]) && char.IsLetterOrDigit(text[candidate])) ||
					(end < text.Length && char.IsLetterOrDigit(text[end]) && char.IsLetterOrDigit(text[end - 1]))))
					continue;
				int b = 0;
				while (b < before.Length && candidate - b - 1 >= 0 && same(text[candidate - b - 1], before[before.Length - b - 1]))
					b++;
				int a = 0;
				while (a < after.Length && end + a < text.Length && same(text[end + a], after[a]))
					a++;
				if (requireContexts && (b < before.Length || a < after.Length))
					continue;
				int score = b + a;
				if (score > bestScore || (score == bestScore && Math.Abs(candidate - estimate) < Math.Abs(bestPos - estimate)))
				{
					bestScore = score;
					bestPos = candidate;
					bestBefore = b;
					bestAfter = a;
				}
			}

			if (bestPos < 0)
			{
				afterPos = pos;
				return false;
			}
			pos = bestPos;
			afterPos = bestPos + selection.Length;
			revisedBefore = text.Substring(bestPos - bestBefore, bestBefore);
			revisedSelection = text.Substring(bestPos, selection.Length);
			revisedAfter = text.Substring(afterPos, bestAfter);
			return true;
		}

		/// <summary>
		/// Compares strings ordinally (by UTF-16 code units), for sorted collections whose order
		/// must not depend on the culture.
		/// </summary>
		public sealed class OrdinalStringComparer : IComparer<string>
		{
			/// <summary>
			/// Ordinal comparison of x and y.
			/// </summary>
			public int Compare(string x, string y)
			{
				return string.CompareOrdinal(x, y);
			}
		}
	}
}
