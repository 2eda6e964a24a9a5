/*
 * Holds one special-character entry (code, name, character and replacement value) and turns text
 * containing such characters into HTML, wrapping each one in a span with CSS classes derived from
 * the entry's code. Load finds a text file beside the executing assembly and passes its lines to
 * LoadFromLines, which skips comments and blank lines and splits each line on the "-->" delimiter
 * into five positional fields. The resulting list feeds MarkWhiteSpaceInText, which matches actual
 * characters, or ReplaceWhiteSpaceInText, which matches "u+XXXX" codes. Display names are
 * localized on every read through a fixed table of known English names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using NetLoc;
using SIL.IO;

namespace PtxUtils.AutoReplace
{
	public sealed class AutoReplaceEntry
	{
		#region Constants

		/// <summary>
		/// Load looks for this name under an "AutoReplace" folder beside the executing assembly.
		/// </summary>
		public const string defaultFileName = @"DefaultAutoReplace.txt";
		/// <summary>
		/// Splits each file line into five positional fields, so a field that contains this
		/// sequence shifts every field after it.
		/// </summary>
		public const string fieldDelimiter = "-->";

		/// <summary>
		/// GetLocalizedName matches names against these exact strings, so editing one changes which
		/// file names get translated.
		/// </summary>
		public const string EmSpaceName = "Em Space";
		public const string EnSpaceName = "En Space";
		public const string SimpleSpaceName = "Simple Space";
		public const string NoBreakSpaceName = "No-Break Space";
		public const string NarrowSpaceName = "Narrow No-Break Space";
		public const string ThinSpaceName = "Thin Space";
		public const string HairSpaceName = "Hair Space";
		public const string IdeographicSpaceName = "Ideographic Space (CJK)";
		public const string ZeroWidthSpaceName = "Zero-Width Space";
		public const string ZeroWidthNonJoinerName = "Zero-Width Non-Joiner";
		public const string ZeroWidthJoinerName = "Zero-Width Joiner";
		public const string WordJoinerName = "Word Joiner";
		public const string LeftToRightMarkName = "Left-to-Right Mark";
		public const string RightToLeftMarkName = "Right-to-Left Mark";
		public const string LeftToRightIsolateName = "Left-to-Right Isolate";
		public const string RightToLeftIsolateName = "Right-to-Left Isolate";
		public const string PopDirectionalIsolateName = "Pop Directional Isolate";

		#endregion Constants

		#region Data members

		/// <summary>
		/// Holds a "U+XXXX" form, since HtmlChar and CssClassName strip an uppercase "U+" prefix
		/// from it.
		/// </summary>
		private readonly string code;
		private string name;
		/// <summary>
		/// ReplaceWhiteSpaceInText compares this against each "u+xxxx" code in text, ignoring case.
		/// </summary>
		private readonly string unicode;
		/// <summary>
		/// The first char of the file's fourth field, which MarkWhiteSpaceInText compares against
		/// each char of the text.
		/// </summary>
		private readonly char unicodeChar;
		private string replaceVal;

		#endregion Data members

		#region Constructor

		/// <summary>
		/// Stores values as given; escape expansion happens in LoadFromLines before this is called.
		/// </summary>
		public AutoReplaceEntry(string code, string name, string unicode, char unicodeChar, string replaceVal)
		{
			this.code = code;
			this.name = name;
			this.unicode = unicode;
			this.unicodeChar = unicodeChar;
			this.replaceVal = replaceVal;
		}

		#endregion Constructor

		#region Properties

		public string Code
		{
			get { return code; }
		}

		public bool CanHaveShortcut
		{
			// False only for the exact, case-sensitive code "U+E080".
			get { return Code != "U+E080"; }
		}

		/// <summary>
		/// Reads return the localized form, while the setter stores the raw name, so a value read
		/// back may differ from the one set.
		/// </summary>
		public string Name
		{
			get { return GetLocalizedName(); }
			set { name = value; }
		}

		public string Unicode
		{
			get { return unicode; }
		}

		public Char UnicodeChar
		{
			get { return unicodeChar;}
		}

		public string ReplaceVal
		{
			get { return replaceVal; }
			// Unlike the other values, the replacement can change after construction.
			set { replaceVal = value; }
		}

		#endregion Properties

		#region Computed properties

		/// <summary>
		/// Android needs a character reference instead of a named and a Local Storage url
		/// </summary>
		public string HtmlChar
		{
			// Example: "U+2003" becomes "&#x2003;".
			get { return code.Replace("U+", "&#x") + ";"; }
		}

		public string MenuName
		{
			// For example, name "Em Space" with unicode "U+2003" gives "Em Space (U+2003)" when no
			// translation applies.
			get { return Name + " (" + Unicode + ")"; }
		}

		public string CssClassName
		{
			// Yields two classes, for example code "U+E080" gives "autoReplace autoReplace_E080";
			// these are the class names MarkWhiteSpaceInText and ReplaceWhiteSpaceInText emit.
			get { return "autoReplace" + " autoReplace_" + Code.Replace("U+", ""); }
		}

		#endregion Computed properties

		/// <summary>
		/// Returns the localized version of name, translating it first.
		/// </summary>
		/// <returns></returns>
		string GetLocalizedName()
		{
			return GetLocalizedName(name);
		}

		/// <summary>
		/// Each known name maps to a fixed localization key with the English name as fallback; any
		/// other name, null included, matches no case and is returned unchanged.
		/// </summary>
		public static string GetLocalizedName(string name)
		{
			switch (name)
			{
				case EmSpaceName: return Localizer.Str("AutoReplaceEntry_1", EmSpaceName);
				case EnSpaceName: return Localizer.Str("AutoReplaceEntry_2", EnSpaceName);
				case SimpleSpaceName: return Localizer.Str("AutoReplaceEntry_3", SimpleSpaceName);
				case NoBreakSpaceName: return Localizer.Str("AutoReplaceEntry_4", NoBreakSpaceName);
				case NarrowSpaceName: return Localizer.Str("AutoReplaceEntry_5", NarrowSpaceName);
				case ThinSpaceName: return Localizer.Str("AutoReplaceEntry_6", ThinSpaceName);
				case HairSpaceName: return Localizer.Str("AutoReplaceEntry_HairSpace", HairSpaceName);
				case IdeographicSpaceName: return Localizer.Str("AutoReplaceEntry_7", IdeographicSpaceName);
				case ZeroWidthSpaceName: return Localizer.Str("AutoReplaceEntry_8", ZeroWidthSpaceName);
				case ZeroWidthNonJoinerName: return Localizer.Str("AutoReplaceEntry_9", ZeroWidthNonJoinerName);
				case ZeroWidthJoinerName: return Localizer.Str("AutoReplaceEntry_10", ZeroWidthJoinerName);
				case WordJoinerName: return Localizer.Str("AutoReplaceEntry_11", WordJoinerName);
				case LeftToRightMarkName: return Localizer.Str("AutoReplaceEntry_12", LeftToRightMarkName);
				case RightToLeftMarkName: return Localizer.Str("AutoReplaceEntry_13", RightToLeftMarkName);
				case LeftToRightIsolateName: return Localizer.Str("AutoReplaceEntry_14", LeftToRightIsolateName);
				case RightToLeftIsolateName: return Localizer.Str("AutoReplaceEntry_15", RightToLeftIsolateName);
				case PopDirectionalIsolateName: return Localizer.Str("AutoReplaceEntry_16", PopDirectionalIsolateName);
			}
			return name;
		}

		#region Static methods

		/// <summary>
		/// Read the whitespace definitions from DefaultAutoReplace.txt
		/// </summary>
		public static List<AutoReplaceEntry> Load()
		{
			// Resolved against the assembly's folder, not the working directory.
			var exeFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var whiteSpaceFile = Path.Combine(exeFilePath, "AutoReplace", defaultFileName);
			// A missing file gives an empty list rather than an exception.
			if (!File.Exists(whiteSpaceFile))
				return new List<AutoReplaceEntry>();
			var contents = RobustFile.ReadAllText(whiteSpaceFile, Encoding.UTF8);
			// ReSharper disable once UnusedVariable
			var containsEmSpace = StringUtils.Contains(contents, '\u2003');
			return LoadFromLines(RobustFile.ReadAllLines(whiteSpaceFile, Encoding.UTF8));
		}
		/// <summary>
		/// Each kept line must give at least five fields: fewer throw IndexOutOfRangeException, and
		/// an empty fourth field makes First throw InvalidOperationException. Fields past the fifth
		/// are ignored.
		/// </summary>
		public static List<AutoReplaceEntry> LoadFromLines(IEnumerable<string> fileLines)
		{
			var whiteSpaceItems = new List<AutoReplaceEntry>();
			// ReSharper disable once LoopCanBeConvertedToQuery
			foreach (var line in fileLines)
			{
				// Lines starting with '#' and blank or whitespace-only lines produce no entry.
				if (StringUtils.StartsWith(line, '#') || line.Trim().Length == 0)
					continue;

				// StringSplitOptions.None keeps empty fields so positions stay fixed; for example
				// "a-->-->c-->d-->e" gives five fields with an empty second one.
				var splitLine = line.Split(new[] { fieldDelimiter }, StringSplitOptions.None);
				var fieldCount = splitLine.Length;

				// The raw fourth field supplies the character, and only its first char is kept;
				// unlike the other fields, it is not passed through escape expansion.
				var unicodeBytes = Encoding.Unicode.GetBytes(splitLine[3]);
				var unicodeChars = Encoding.Unicode.GetChars(unicodeBytes);

				var charNum = unicodeChars.Length;

				// Fields 0, 1, 2 and 4 become code, name, unicode and replacement value after
				// StringUtils.ReplaceUnicodeEscapeCharacters.
				whiteSpaceItems.Add(new AutoReplaceEntry(StringUtils.ReplaceUnicodeEscapeCharacters(splitLine[0]),
					StringUtils.ReplaceUnicodeEscapeCharacters(splitLine[1]),
					StringUtils.ReplaceUnicodeEscapeCharacters(splitLine[2]),
					unicodeChars.First(), StringUtils.ReplaceUnicodeEscapeCharacters(splitLine[4])));
			}
			return whiteSpaceItems;
		}

		public static string MarkWhiteSpaceInText(List<AutoReplaceEntry> replaceEntries, string text, bool wrapInSpan)
		{
			var htmlFrag = new StringBuilder();

			if (wrapInSpan)
				htmlFrag.Append("<span>");
			foreach (var c in text)
			{
				var wsEntry = replaceEntries.FirstOrDefault(e => (e.UnicodeChar == c));
				if (wsEntry != null)
					htmlFrag.Append($"<span class='{wsEntry.CssClassName}'>{c}</span>");
				else
					htmlFrag.Append(c);
			}
			if (wrapInSpan)
				htmlFrag.Append("</span>");

			return htmlFrag.ToString();
		}

		/// <summary>
		/// Replace the u+XXXX codes with a span of the matching class
		/// so that css can render a visible stand-in for the whitespace
		/// </summary>
		public static string ReplaceWhiteSpaceInText(List<AutoReplaceEntry> replaceEntries, string text, bool wrapInSpan)
		{
			var htmlFrag = new StringBuilder();

			if (wrapInSpan)
				htmlFrag.Append("<span>");

			// Find each u+xxxx code
			Regex autoReplaceRegEx = new Regex(@"u\+[0-9A-Fa-f]{4}", RegexOptions.IgnoreCase);
			// Start of the text not yet copied; with no codes present it stays 0, so the whole
			// text is appended after the loop.
			int currIndex = 0;
			foreach (Match match in autoReplaceRegEx.Matches(text))
			{
				// Add in the text before the whitespace 0-->Index in text
				htmlFrag.Append(text.Substring(currIndex, match.Index - currIndex));

				//add the substituted stand-in
				var wsEntry = replaceEntries.FirstOrDefault(e => (string.Equals(e.Unicode, match.Value, StringComparison.OrdinalIgnoreCase)));
				// Case is ignored on both sides, so "u+2003" finds an entry with Unicode "U+2003";
				// a code with no entry is kept exactly as typed.
				if (wsEntry != null)
					htmlFrag.Append($"<span class='{wsEntry.CssClassName}'>{wsEntry.unicodeChar}</span>");
				else
					htmlFrag.Append(match.Value);
				// Moving past the match stops the next Substring from copying the code again.
				currIndex = match.Index + match.Length;
			}

			// Appends whatever follows the last code.
			htmlFrag.Append(text.Substring(currIndex));
			if (wrapInSpan)
				htmlFrag.Append("</span>");

			return htmlFrag.ToString();
		}

		#endregion Static methods
	}
}
