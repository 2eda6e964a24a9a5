using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// One token of USFM text: a marker (with its data, such as a verse number or a note caller),
	/// an end marker, a run of text or the attributes of a character style. A list of tokens
	/// written back with <see cref="ToUsfm"/> gives the USFM again.
	/// </summary>
	public class UsfmToken
	{
		private static readonly Regex spacesRegex = new Regex(@"[ \t\r\n]+", RegexOptions.Compiled);
		private static readonly Regex spacesBeforeNewLineRegex = new Regex(@" +(\r\n|\z)", RegexOptions.Compiled);
		private static readonly Regex attributeRegex = new Regex(@"\G\s*(?<name>[\w-]+)\s*=\s*""(?<value>[^""]*)""\s*",
			RegexOptions.Compiled);

		/// <summary>
		/// Makes a token. For an end token the marker ends with "*"; data is a verse or chapter
		/// number, a book code, a note caller or the attributes of an attribute or milestone token.
		/// </summary>
		public UsfmToken(UsfmTokenType type, string marker, string text, string endMarker, string data = null)
		{
			Type = type;
			Marker = marker;
			Text = text;
			EndMarker = endMarker;
			Data = data;
		}

		/// <summary>The kind of token.</summary>
		public UsfmTokenType Type { get; }

		/// <summary>The marker without its backslash (null for text).</summary>
		public string Marker { get; }

		/// <summary>The text of a text token (null for others).</summary>
		public string Text { get; }

		/// <summary>The end marker that closes this marker (e.g. "f*"), or null.</summary>
		public string EndMarker { get; }

		/// <summary>The data that follows the marker, or null.</summary>
		public string Data { get; }

		/// <summary>True when the token has data.</summary>
		public bool HasData => !string.IsNullOrEmpty(Data);

		/// <summary>The attributes of a character style, paragraph or milestone, or null.</summary>
		public NamedAttribute[] Attributes { get; set; }

		/// <summary>True when the token has attributes.</summary>
		public bool HasAttributes => Attributes != null && Attributes.Length > 0;

		#region Writing USFM
		/// <summary>
		/// The token as USFM. With includeNewlines, book, chapter, paragraph and verse markers
		/// start a new line; with addSpaces, a space follows a start marker (and its data).
		/// </summary>
		public string ToUsfm(bool includeNewlines = false, bool addSpaces = true)
		{
			switch (Type)
			{
			case UsfmTokenType.Text:
				return Text ?? "";
			case UsfmTokenType.Attribute:
				return ToAttributeString();
			case UsfmTokenType.End:
				return "\\" + Marker;
			case UsfmTokenType.Milestone:
			case UsfmTokenType.MilestoneEnd:
				return "\\" + Marker + (HasData ? " |" + Data : "") + "\\*";
			}

			var sb = new StringBuilder();
			if (includeNewlines && (Type == UsfmTokenType.Book || Type == UsfmTokenType.Chapter ||
				Type == UsfmTokenType.Paragraph || Type == UsfmTokenType.Verse))
			{
				sb.Append("\r\n");
			}
			sb.Append('\\').Append(Marker);
			if (HasData)
				sb.Append(' ').Append(Data);
			if (addSpaces)
				sb.Append(' ');
			return sb.ToString();
		}

		/// <summary>
		/// The attributes as written before an end marker: "|" then the attribute text.
		/// </summary>
		public string ToAttributeString()
		{
			if (Type == UsfmTokenType.Attribute)
				return "|" + Data;
			return HasAttributes ? "|" + string.Join(" ", Attributes.Select(a => a.ToString())) : "";
		}
		#endregion

		#region Attributes
		/// <summary>
		/// The value of the attribute of the given name, or "" when the token has none.
		/// </summary>
		public string GetAttribute(string name)
		{
			return GetAttribute(Attributes, new Enum<AttributeName>(name));
		}

		/// <summary>
		/// The value of the attribute of the given name in a list of attributes (which may be
		/// null), or "" when there is none.
		/// </summary>
		public static string GetAttribute(NamedAttribute[] attributes, Enum<AttributeName> name)
		{
			if (attributes == null)
				return "";
			NamedAttribute attribute = attributes.FirstOrDefault(a => a.Name == name);
			return attribute?.Value ?? "";
		}

		/// <summary>
		/// Sets the token's attributes from attribute text (name="value" pairs, or a bare value for
		/// the default attribute when defaultAttributeName is not Null). Returns false, leaving the
		/// attributes as they were, when the text is not valid attribute text; adjustedText is then
		/// the text to keep in the USFM ("|" and the attribute text).
		/// </summary>
		public bool SetAttributes(string attributesValue, Enum<AttributeName> defaultAttributeName, ref string adjustedText,
			bool preserveWhitespace)
		{
			string value = attributesValue ?? "";
			if (value.Trim().Length == 0)
			{
				adjustedText = "|" + value;
				return false;
			}

			var attributes = new List<NamedAttribute>();
			int position = 0;
			Match match;
			while (position < value.Length && (match = attributeRegex.Match(value, position)).Success)
			{
				attributes.Add(new NamedAttribute(match.Groups["name"].Value, match.Groups["value"].Value,
					match.Groups["name"].Index));
				position = match.Index + match.Length;
			}

			if (attributes.Count > 0 && position == value.Length)
			{
				Attributes = attributes.ToArray();
				return true;
			}

			if (!value.Contains("=") && defaultAttributeName != Enum<AttributeName>.Null)
			{
				string defaultValue = preserveWhitespace ? value : value.Trim();
				Attributes = new[] { new NamedAttribute(defaultAttributeName, defaultValue) };
				return true;
			}

			adjustedText = "|" + value;
			return false;
		}
		#endregion

		#region Tokenizing
		/// <summary>
		/// Splits USFM into tokens using the stylesheet of a project's book.
		/// </summary>
		public static List<UsfmToken> Tokenize(ScrText scrText, int bookNum, string usfm, bool preserveWhitespace = false)
		{
			return Tokenize(scrText.ScrStylesheet(bookNum), usfm, preserveWhitespace);
		}

		/// <summary>
		/// Splits USFM into tokens using the stylesheet to tell the kinds of markers apart. Unless
		/// preserveWhitespace is set, runs of whitespace (line breaks included) become one space and
		/// the space after a marker belongs to the marker; with it, all whitespace stays in the
		/// text tokens. Text before a character style's end marker that holds "|" gives an
		/// attribute token, and the attributes are set on the character style's token.
		/// </summary>
		public static List<UsfmToken> Tokenize(ScrStylesheet scrStylesheet, string usfm, bool preserveWhitespace = false)
		{
			var tokens = new List<UsfmToken>();
			if (string.IsNullOrEmpty(usfm))
				return tokens;
			if (!preserveWhitespace)
				usfm = RegularizeSpaces(usfm);

			var text = new StringBuilder();
			int index = 0;
			while (index < usfm.Length)
			{
				int next = usfm.IndexOf('\\', index);
				if (next < 0)
				{
					text.Append(usfm, index, usfm.Length - index);
					break;
				}
				text.Append(usfm, index, next - index);
				index = next;

				int end = index + 1;
				while (end < usfm.Length && !char.IsWhiteSpace(usfm[end]) && usfm[end] != '\\' && usfm[end] != '*')
					end++;
				string marker = usfm.Substring(index + 1, end - index - 1);
				if (marker.Length == 0 || marker == "+")
				{
					// A backslash that starts no marker stays in the text.
					text.Append(usfm, index, end - index);
					index = end;
					continue;
				}

				FlushText(tokens, text);
				if (end < usfm.Length && usfm[end] == '*')
				{
					index = end + 1;
					AddEndToken(scrStylesheet, tokens, marker, preserveWhitespace);
					continue;
				}

				index = end;
				ScrTag tag = scrStylesheet.GetTag(marker);
				UsfmTokenType type = GetTokenType(tag, marker);
				string data = null;
				string endMarker = null;
				switch (type)
				{
				case UsfmTokenType.Book:
				case UsfmTokenType.Chapter:
				case UsfmTokenType.Verse:
				case UsfmTokenType.Note:
					data = ReadData(usfm, ref index);
					if (type == UsfmTokenType.Note)
						endMarker = tag.Endmarker;
					break;
				case UsfmTokenType.Milestone:
				case UsfmTokenType.MilestoneEnd:
					data = ReadMilestoneAttributes(usfm, ref index);
					break;
				case UsfmTokenType.Character:
					if (tag.Endmarker != null)
						endMarker = (marker.StartsWith("+", StringComparison.Ordinal) ? "+" : "") + tag.Endmarker;
					break;
				case UsfmTokenType.Paragraph:
					endMarker = tag.Endmarker;
					break;
				}

				// The space after a marker (and its data) separates it from the text.
				if (!preserveWhitespace && type != UsfmTokenType.Milestone && type != UsfmTokenType.MilestoneEnd &&
					index < usfm.Length && usfm[index] == ' ')
				{
					index++;
				}

				var token = new UsfmToken(type, marker, null, endMarker, data);
				if ((type == UsfmTokenType.Milestone || type == UsfmTokenType.MilestoneEnd) && data != null)
				{
					string adjusted = null;
					token.SetAttributes(data, DefaultAttributeName(tag), ref adjusted, preserveWhitespace);
				}
				tokens.Add(token);
			}
			FlushText(tokens, text);
			return tokens;
		}

		private static UsfmTokenType GetTokenType(ScrTag tag, string marker)
		{
			if (tag.HasProperty("book"))
				return UsfmTokenType.Book;
			if (tag.HasProperty("chapter") && tag.StyleType == ScrStyleType.scParagraphStyle)
				return UsfmTokenType.Chapter;
			if (tag.HasProperty("verse"))
				return UsfmTokenType.Verse;
			switch (tag.StyleType)
			{
			case ScrStyleType.scParagraphStyle:
				return UsfmTokenType.Paragraph;
			case ScrStyleType.scCharacterStyle:
				return UsfmTokenType.Character;
			case ScrStyleType.scNoteStyle:
				return UsfmTokenType.Note;
			case ScrStyleType.scMilestone:
				return marker.EndsWith("-e", StringComparison.Ordinal) ? UsfmTokenType.MilestoneEnd : UsfmTokenType.Milestone;
			default:
				return UsfmTokenType.Unknown;
			}
		}

		private static Enum<AttributeName> DefaultAttributeName(ScrTag tag)
		{
			string name = tag.DefaultAttribute;
			return name == null ? Enum<AttributeName>.Null : new Enum<AttributeName>(name);
		}

		/// <summary>
		/// Reads the word after a marker (a verse or chapter number, a book code or a caller).
		/// </summary>
		private static string ReadData(string usfm, ref int index)
		{
			int start = index;
			while (start < usfm.Length && (usfm[start] == ' ' || usfm[start] == '\t'))
				start++;
			int end = start;
			while (end < usfm.Length && !char.IsWhiteSpace(usfm[end]) && usfm[end] != '\\')
				end++;
			if (end == start)
				return null;
			index = end;
			return usfm.Substring(start, end - start);
		}

		/// <summary>
		/// Reads the attributes of a milestone (" |attributes\*") and its closing "\*".
		/// </summary>
		private static string ReadMilestoneAttributes(string usfm, ref int index)
		{
			int start = index;
			while (start < usfm.Length && char.IsWhiteSpace(usfm[start]))
				start++;
			if (start < usfm.Length && usfm[start] == '|')
			{
				int close = usfm.IndexOf("\\*", start, StringComparison.Ordinal);
				int nextMarker = usfm.IndexOf('\\', start);
				if (close >= 0 && close == nextMarker)
				{
					index = close + 2;
					return usfm.Substring(start + 1, close - start - 1).Trim();
				}
			}
			else if (string.CompareOrdinal(usfm, start, "\\*", 0, 2) == 0)
			{
				index = start + 2;
			}
			return null;
		}

		/// <summary>
		/// Adds an end token. When it ends a character style and the text just before it holds
		/// "|", the text after the "|" becomes the style's attributes.
		/// </summary>
		private static void AddEndToken(ScrStylesheet scrStylesheet, List<UsfmToken> tokens, string marker,
			bool preserveWhitespace)
		{
			string baseMarker = marker.TrimStart('+');
			ScrTag tag = scrStylesheet.GetTag(baseMarker);
			int last = tokens.Count - 1;
			if (tag.StyleType == ScrStyleType.scCharacterStyle && last > 0 && tokens[last].Type == UsfmTokenType.Text &&
				tokens[last].Text.Contains("|"))
			{
				int start = tokens.FindLastIndex(last, t => t.Type == UsfmTokenType.Character && t.Marker.TrimStart('+') == baseMarker);
				if (start >= 0)
				{
					string text = tokens[last].Text;
					int bar = text.IndexOf('|');
					string attributesText = text.Substring(bar + 1);
					string adjusted = null;
					if (tokens[start].SetAttributes(attributesText, DefaultAttributeName(tag), ref adjusted, preserveWhitespace))
					{
						tokens.RemoveAt(last);
						if (bar > 0)
							tokens.Add(new UsfmToken(UsfmTokenType.Text, null, text.Substring(0, bar), null));
						tokens.Add(new UsfmToken(UsfmTokenType.Attribute, tokens[start].Marker, null, null, attributesText));
					}
				}
			}
			tokens.Add(new UsfmToken(UsfmTokenType.End, marker + "*", null, null));
		}

		private static void FlushText(List<UsfmToken> tokens, StringBuilder text)
		{
			if (text.Length == 0)
				return;
			tokens.Add(new UsfmToken(UsfmTokenType.Text, null, text.ToString(), null));
			text.Length = 0;
		}
		#endregion

		#region Normalizing
		/// <summary>
		/// Normalizes the USFM of a project's book (whitespace regularized, markers of books,
		/// chapters, paragraphs and verses on lines of their own).
		/// </summary>
		public static string NormalizeUsfm(ScrText scrText, int bookNum, string usfm)
		{
			return NormalizeUsfm(scrText.ScrStylesheet(bookNum), usfm, false, scrText);
		}

		/// <summary>
		/// Normalizes USFM by tokenizing it and writing the tokens back. Unless preserveWhitespace is
		/// set, whitespace is regularized, book, chapter, paragraph and verse markers start a line,
		/// and the spaces at the ends of lines (the last included) become line breaks. The project
		/// (which may be null) is the one the text belongs to; the normalizing does not depend on it.
		/// </summary>
		public static string NormalizeUsfm(ScrStylesheet scrStylesheet, string usfm, bool preserveWhitespace, ScrText scrText)
		{
			List<UsfmToken> tokens = Tokenize(scrStylesheet, usfm, preserveWhitespace);
			var sb = new StringBuilder(usfm?.Length ?? 0);
			foreach (UsfmToken token in tokens)
				sb.Append(token.ToUsfm(!preserveWhitespace, !preserveWhitespace));
			if (preserveWhitespace)
				return sb.ToString();

			string result = spacesBeforeNewLineRegex.Replace(sb.ToString(), "\r\n");
			if (result.StartsWith("\r\n", StringComparison.Ordinal))
				result = result.Substring(2);
			return result;
		}

		/// <summary>
		/// Turns every run of whitespace (spaces, tabs, line breaks) into one space.
		/// </summary>
		public static string RegularizeSpaces(string text)
		{
			return text == null ? null : spacesRegex.Replace(text, " ");
		}
		#endregion

		#region Ruby glosses
		/// <summary>
		/// The glosses of a ruby gloss attribute ("a:b:c", one gloss per base character or part),
		/// each trimmed when trim is set.
		/// </summary>
		public static string[] ParseRubyGlosses(string glosses, bool trim)
		{
			string[] parts = (glosses ?? "").Split(':');
			return trim ? parts.Select(p => p.Trim()).ToArray() : parts;
		}

		/// <summary>
		/// A ruby gloss attribute in its normal form: the glosses trimmed and joined with ":".
		/// </summary>
		public static string NormalizeRubyGlosses(string glosses)
		{
			return string.Join(":", ParseRubyGlosses(glosses, true));
		}
		#endregion

		#region Object overrides
		/// <summary>
		/// Tokens are equal when their kind, marker, text, end marker, data and attributes are.
		/// </summary>
		public override bool Equals(object obj)
		{
			var token = obj as UsfmToken;
			return token != null && token.Type == Type && token.Marker == Marker && token.Text == Text &&
				token.EndMarker == EndMarker && token.Data == Data && token.ToAttributeString() == ToAttributeString();
		}

		/// <summary>
		/// A hash of the kind, marker, text and data.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCode.Combine(Type, Marker, Text, Data);
		}

		/// <summary>
		/// The kind of token and its USFM.
		/// </summary>
		public override string ToString()
		{
			return Type + " " + ToUsfm(false, true);
		}
		#endregion

		/// <summary>
		/// The USFM of the tokens, each as <see cref="ToUsfm(bool, bool)"/> gives it (no new lines,
		/// a space after each start marker).
		/// </summary>
		public static string ToUsfm(List<UsfmToken> tokens)
		{
			var sb = new StringBuilder();
			foreach (UsfmToken token in tokens)
				sb.Append(token.ToUsfm(false, true));
			return sb.ToString();
		}

		/// <summary>
		/// The text of the text tokens, with a space for each other token.
		/// </summary>
		public static string JoinTextReplacingNonTextTokensWithSpaces(List<UsfmToken> tokens)
		{
			return string.Concat(tokens.Select(token => token.Type == UsfmTokenType.Text ? token.Text : " "));
		}

		/// <summary>
		/// The USFM of a project's book as a USFM 2 (Paratext 7) project keeps it: the USFM 3
		/// attributes of markers (after "|") dropped, the rest normalized as
		/// <see cref="NormalizeUsfm(ScrText, int, string)"/> does.
		/// </summary>
		public static string ConvertToParatext7Format(ScrText scrText, int bookNum, string usfm)
		{
			List<UsfmToken> tokens = Tokenize(scrText, bookNum, usfm);
			foreach (UsfmToken token in tokens)
				token.Attributes = null;
			return NormalizeUsfm(scrText, bookNum, string.Concat(tokens.Select(token => token.ToUsfm(true, true))));
		}
	}
}
