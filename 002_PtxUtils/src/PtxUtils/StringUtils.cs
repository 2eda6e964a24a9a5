using System.Globalization;
using System.Text.RegularExpressions;

namespace PtxUtils
{
	/// <summary>
	/// String helpers.
	/// </summary>
	public static class StringUtils
	{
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
	}
}
