using System;
using System.Text;

namespace PtxUtils
{
	/// <summary>
	/// Extension methods on strings and on the bytes of strings.
	/// </summary>
	public static class StringExtensions
	{
		/// <summary>
		/// The string without chars at its end for which the test is true.
		/// </summary>
		public static string TrimEnd(this string str, Func<char, bool> trimChar)
		{
			int end = str.Length;
			while (end > 0 && trimChar(str[end - 1]))
				end--;
			return str.Substring(0, end);
		}

		/// <summary>
		/// The string without chars at its start for which the test is true.
		/// </summary>
		public static string TrimStart(this string str, Func<char, bool> trimChar)
		{
			int start = 0;
			while (start < str.Length && trimChar(str[start]))
				start++;
			return str.Substring(start);
		}

		/// <summary>
		/// The string without the marks that set text direction: LRM, RLM, ALM, the embedding and
		/// override marks (U+202A-U+202E) and the isolates (U+2066-U+2069).
		/// </summary>
		public static string RemoveDirectionMarkers(this string str)
		{
			if (string.IsNullOrEmpty(str))
				return str;
			var sb = new StringBuilder(str.Length);
			foreach (char c in str)
			{
				if (c == '\u200E' || c == '\u200F' || c == '\u061C' || (c >= '\u202A' && c <= '\u202E') ||
					(c >= '\u2066' && c <= '\u2069'))
					continue;
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Hash of the string (SHA-1 of its UTF-8 bytes) in base 64, cut to maxChars chars
		/// (0: the whole hash).
		/// </summary>
		public static string FindHashBase64(this string str, int maxChars)
		{
			return StringUtils.FindHashBase64Internal(str, maxChars);
		}

		/// <summary>
		/// The string without a byte order mark at its start.
		/// </summary>
		public static string RemoveBOM(this string str)
		{
			return !string.IsNullOrEmpty(str) && str[0] == '\uFEFF' ? str.Substring(1) : str;
		}

		/// <summary>
		/// The UTF-8 bytes of the string (no byte order mark).
		/// </summary>
		public static byte[] ConvertToByteArray(this string str)
		{
			return Encoding.UTF8.GetBytes(str);
		}

		/// <summary>
		/// The string held in UTF-8 bytes; a byte order mark at the start is dropped.
		/// </summary>
		public static string ConvertToString(this byte[] bytes)
		{
			return Encoding.UTF8.GetString(bytes).RemoveBOM();
		}

		/// <summary>
		/// The string with each line end as CR LF.
		/// </summary>
		public static string Unix2Dos(this string str)
		{
			return str?.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
		}
	}
}
