using NetLoc;
using PtxUtils;
using SIL.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Paratext.Data
{
	public class TextMapper
	{
		public bool errorsEncountered = false;

		private RegexReplacement currentPattern;

		public TextMapper()
		{
		}

		public List<RegexReplacement> ReadMap(ScrText scrText, string relFilePath = "PrintDraftChanges.txt")
		{
			List<RegexReplacement> listOfPatterns;
			try
			{
				// Any failure reading or parsing the project file leads to the fallback below.
				listOfPatterns = InputMap(scrText.FileManager.ReadAllLines(relFilePath, null), relFilePath);
			}
			catch (Exception)
			{
				// If the changes file is absent, use the version in the application's base folder
				if (relFilePath.Equals("PrintDraftChanges.txt", StringComparison.OrdinalIgnoreCase))
				{
					var baseFilePath = Path.Combine(ParatextInfo.BaseFolder, "FileMenu", relFilePath);
					// Errors are still reported under the project-relative name, not the
					// base-folder path.
					listOfPatterns = InputMap(scrText.FileManager.ReadAllLines(baseFilePath, null), relFilePath);
				}
				else
					throw;
			}

			return listOfPatterns;
		}

		/// <summary>
		/// This is called from Utility.exe
		/// </summary>
		public List<RegexReplacement> ReadMap(string changesFile, Encoding encoding)
		{
			var input = RobustFile.ReadAllLines(changesFile, encoding);
			return InputMap(input, Path.GetFileName(changesFile));
		}

		protected List<RegexReplacement> InputMap(IEnumerable<string> changes, string fileName)
		{
			List<RegexReplacement> listOfPatterns = new List<RegexReplacement>();

			int i = 0;
			foreach (string line in changes)
			{
				// Line numbers count from 1 and include blank and comment lines, so error messages
				// point at the real file line.
				i++;
				string pattern = line.Trim();
				// Blank lines and lines starting with '#' after trimming are skipped.
				if (!pattern.Equals("") && !pattern.StartsWith("#", StringComparison.Ordinal))
				{
					RegexReplacement find = new RegexReplacement();
					try
					{
						find = InputMap(pattern);
					}
					catch (Exception oException)
					{
						// A bad line is reported and an empty RegexReplacement is still added, so
						// it keeps its place and the list has one entry per rule line.
						Alert.Show(string.Format
							(Localizer.Str("TextMapper_1", "There is a problem with an expression on line {0} in the file \"{1}\":\n\n{2}"),
							 i, fileName, oException.Message), Localizer.Str("TextMapper_2", "Changes Table Error"));
						errorsEncountered = true;
					}
					listOfPatterns.Add(find);
				}
			}

			return listOfPatterns;
		}

		protected static RegexReplacement InputMap(string line)
		{
			//read the context paramters if needed 
			//allow for several levels of context
			RegexReplacement findIn = new RegexReplacement();

			// Up to two "in" prefixes are read: the first is the outer context, the second the
			// inner.
			if (line.StartsWith("in ", StringComparison.Ordinal))
				findIn.ContextOuter = GetContext(ref line);

			if (line.StartsWith("in ", StringComparison.Ordinal))
				findIn.ContextInner = GetContext(ref line);

			//read the from string

			string pattern1;
			string rest;
			GetQuotedString(line, out pattern1, out rest);

			rest = RemoveGreaterThan(rest);

			string pattern2;
			string rest2;
			GetQuotedString(rest, out pattern2, out rest2);

			VerifyEndOfString(rest2);

			// Find is compiled without extra options; an invalid pattern throws here and is
			// reported by the caller.
			findIn.Find = new Regex(pattern1);
			findIn.Replace = AdaptPyRegExReplacementPattern(pattern2);

			return findIn;
		}

		private static Regex GetContext(ref string line)
		{
			// Drops the "in " prefix, three characters.
			line = line.Substring(3, line.Length - 3);

			string context;
			string rest;
			GetQuotedString(line, out context, out rest);

			// Remove whitspace, colon, whitespace at beginning of rest string.
			line = Regex.Replace(rest, @"^\s*:\s*", "");
			return new Regex(context);
		}

		/// <summary>
		/// Scan the text starting with either a single or double quote character, removing the matching quote
		/// character. Return the remaining unquoted text both quoted and following. If an escaped quotation mark is
		/// contained inside the quoted text, the backslash is removed. If a Hex Unicode notation is inside the quoted
		/// string its translated to a character.
		/// </summary>
		private static void GetQuotedString(string text, out string quoted, out string rest)
		{
			if (text.StartsWith("'", StringComparison.Ordinal))
			{
				GetQuotedStringGivenQuoteCharacter(text, "'", () => Localizer.Str("TextMapper_3",
					"Unmatched single quote mark in the expression:\n{0}"), out quoted, out rest);
			}
			else if (text.StartsWith("\"", StringComparison.Ordinal))
			{
				GetQuotedStringGivenQuoteCharacter(text, "\"", () => Localizer.Str("TextMapper_4",
					"Unmatched double quote mark in the expression:\n{0}"), out quoted, out rest);
			}
			else
				throw new ArgumentException(Localizer.Str("TextMapper_5", "Expression string does not begin with a quote:\n") + text);
		}

		private static void GetQuotedStringGivenQuoteCharacter(string text, string quote, Func<string> errorMessage,
			out string quoted, out string rest)
		{
			string afterOpeningQuote = text.Substring(1);
			// The lookbehind makes a quote split only when preceded by an even number of
			// backslashes, zero included, so \' stays inside while \\' ends the string.
			Regex oNonEscapeSplit = new Regex(@"(?<!(^|[^\\])\\(\\\\)*)" + quote);
			string[] parts = oNonEscapeSplit.Split(afterOpeningQuote);
			// If there is not an ending quote character, throw an exception.
			if (parts.Length < 2)
				throw new ArgumentException(string.Format(errorMessage(), text));
			// Split the text only at the first occurance of the quote character.
			parts = oNonEscapeSplit.Split(afterOpeningQuote, 2);

			quoted = parts[0];
			// Remove the backslashes from all escaped quote characters.
			quoted = quoted.Replace(@"\" + quote, quote);
			// If the quoted part contains hex Unicode slash codes, change them to their respective characters.
			quoted = Regex.Replace(quoted, @"\\u....", UndoEscape);
			rest = parts[1];
		}

		/// <summary>
		/// If after getting the quoted string there still is something left over that is not a comment,
		/// it must be an error on the users part.
		/// </summary>
		/// <param name="text"></param>
		private static void VerifyEndOfString(string text)
		{
			string trimmed = text.Trim();
			// Anything after the replacement must be empty or a '#' comment.
			if (!string.IsNullOrEmpty(trimmed) && !trimmed.StartsWith("#", StringComparison.Ordinal))
				throw new ArgumentException(string.Format(Localizer.Str("TextMapper_6", "Only a comment should be left on this line:\n{0}"), text));
		}

		private static string RemoveGreaterThan(string text)
		{
			return Regex.Replace(text, @"^\s*>\s*", "");
		}

		/// <summary>
		/// Print Draft change rules use a modified version of an older change table system. It uses multiple
		/// backslashes as escape codes and quotation marks to delimit the Find and Replace patterns.
		///
		/// C# Regex replacement patterns differ in two major ways from the patterns desired for this implementation.
		/// First, C# makes use of two dollar signs for a single dollar sign, therefore any replacement string that
		/// contains the character '$' needs to be converted to double the amount of '$'. Second, though the
		/// predefined control character code buffer is reordered, Paratext Print Draft files are intended to run just
		/// fine with this order.
		/// </summary>
		/// <param name="pattern">
		/// The text from either a user's custom or Paratext default changes files. This method replaces backslash
		/// escaped control characters with their dollar sign equivalent codes.
		/// </param>
		private static string AdaptSlashCodes(string pattern, params string[] adaptations)
		{
			// The capturing group keeps the \\ pairs and brackets as their own parts, so the
			// escape codes between them can be handled one by one.
			string[] parts = Regex.Split(pattern, @"(\\\\|\[|])");
			for (int i = 0; i < parts.Length - 1; i++)
			{
				if (parts[i] == @"\")
				{
					// A single backslash before a bracket is joined with it, so an escaped bracket
					// is not taken as a class bracket.
					if (parts[i + 1] == "[" || parts[i + 1] == "]")
					{
						parts[i] = parts[i] + parts[i + 1];
						parts[i + 1] = "";
					}
				}
			}
			StringBuilder sb = new StringBuilder("");
			bool replaceBracketCodeWithA = false;
			bool lastwasbracket = false;
			foreach (string part in parts)
			{
				var part2 = part;
				if (part == @"\\")
				{
					lastwasbracket = false;
					for (int i = 0; i < adaptations.Length; i += 2)
					{
						if (adaptations[i] == @"\\")
						{
							// A doubled backslash part is only changed by the \\ adaptation, so
							// \\n stays a literal backslash followed by n.
							part2 = Regex.Replace(part2, @"\\" + adaptations[i], adaptations[i + 1]);
						}
					}
				}
				else if (part == "[")
				{
					// Tracks whether we are inside a character class; bracketed adaptations then
					// lose their outer brackets, as a class inside a class is not wanted.
					lastwasbracket = !replaceBracketCodeWithA;
					replaceBracketCodeWithA = true;
				}
				else if (part == "]")
				{
					replaceBracketCodeWithA = lastwasbracket;
					lastwasbracket = false;
				}
				else if (part == "" || part == "^")
				{
					// Empty parts and a negating caret are kept as they are and leave the bracket state alone
				}
				else
				{
					lastwasbracket = false;
					for (int i = 0; i < adaptations.Length; i += 2)
					{
						if (replaceBracketCodeWithA && adaptations[i + 1].StartsWith("[", StringComparison.Ordinal) &&
							adaptations[i + 1].EndsWith("]", StringComparison.Ordinal))
						{
							part2 = Regex.Replace(part2, @"\\" + adaptations[i], adaptations[i + 1].Substring(1, adaptations[i + 1].Length - 2));
						}
						else
						{
							part2 = Regex.Replace(part2, @"\\" + adaptations[i], adaptations[i + 1]);
						}
					}
				}
				sb.Append(part2);
			}
			return sb.ToString();
		}

		protected static string AdaptPyRegExReplacementPattern(string pattern)
		{
			return AdaptSlashCodes(pattern,
				@"([0-9]+)", "$$$1",
				@"r", "\r",
				@"n", "\n",
				@"t", "\t",
				@"\\", @"\");
		}

		private static string UndoEscape(Match m)
		{
			try
			{
				var result = Convert.ToChar(int.Parse(m.Value.Substring(2, 4),
					 NumberStyles.HexNumber)).ToString(CultureInfo.InvariantCulture);
				return result;
			}
			catch
			{
				// Any parse failure is thrown as an ArgumentException naming the bad match, so the
				// caller can report it for that line.
				throw new ArgumentException(string.Format(Localizer.Str("TextMapper_7",
					"Invalid Hex value used in an expression: {0}"), m));
			}
		}

		/*||||||||||||||||||||||||||||||||||||||
		  ||  Method for Changing Matched Text  ||
		  ||||||||||||||||||||||||||||||||||||||*/

		/// <summary>
		/// Applies each of the given replacements in turn to the text, honoring their outer and inner contexts.
		/// </summary>
		public string MapText(List<RegexReplacement> replacements, string text)
		{
			// Rules apply in file order, each to the output of the one before.
			string t = text;
			foreach (RegexReplacement pattern in replacements)
			{
				// Stored in a field for the match evaluators, so one instance must not run MapText
				// on several threads at once.
				currentPattern = pattern;
				try
				{
					if (currentPattern.ContextOuter != null)
						t = currentPattern.ContextOuter.Replace(t, DoReplacement);
					else
						t = currentPattern.Find.Replace(t, currentPattern.Replace);
				}
				catch
				{
				}
			}
			return t;
		}

		/// <summary>
		/// These two procedures are used to insert the context specific changes.  First to find the 
		/// larger contexts.  Then, when one is found, to change the pieces inside the context.
		/// </summary>
		private string DoReplacement(Match m)
		{
			// Only the text matched by the outer context is changed; the text outside it is left
			// as it was.
			string text = m.ToString();
			if (currentPattern.ContextInner != null)
				text = currentPattern.ContextInner.Replace(text, DoReplacement2);
			else
				text = currentPattern.Find.Replace(text, currentPattern.Replace);
			return text;
		}

		/// <summary>
		/// Manages the inner matches actually replacing the text now.
		/// </summary>
		private string DoReplacement2(Match m)
		{
			string text = m.ToString();
			text = currentPattern.Find.Replace(text, currentPattern.Replace);
			return text;
		}
	}

	public class RegexReplacement
	{
		private Regex regexContextInner;
		private Regex regexContextOuter;
		private Regex regexFind;
		private string replacementString = "";

		public RegexReplacement()
		{
		}

		public Regex ContextOuter
		{
			get { return regexContextOuter; }
			set { regexContextOuter = value; }
		}

		public Regex ContextInner
		{
			get { return regexContextInner; }
			set { regexContextInner = value; }
		}

		public Regex Find
		{
			get { return regexFind; }
			set { regexFind = value; }
		}

		public string Replace
		{
			get { return replacementString; }
			set { replacementString = value; }
		}
	}
}
