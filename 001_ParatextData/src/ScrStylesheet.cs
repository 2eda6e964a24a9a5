using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Paratext.Data
{
	/// <summary>
	/// A USFM stylesheet (.sty file): the markers a project uses, each with its kinds of text and
	/// style, end marker, attributes and formatting. A marker the stylesheet does not hold gets a
	/// tag of unknown style.
	/// </summary>
	public sealed class ScrStylesheet
	{
		private readonly Dictionary<string, ScrTag> tags = new Dictionary<string, ScrTag>();
		private readonly object syncHandle = new object();
		private static readonly Regex rangeMarkerRegex = new Regex(@"^(?<base>.*?)(?<first>\d+)-(?<last>\d+)$", RegexOptions.Compiled);

		/// <summary>
		/// Reads the stylesheet at path, then the markers of the custom stylesheet at customPath
		/// (if given and present), which replace or add to those of the first.
		/// </summary>
		public ScrStylesheet(string path, string customPath)
		{
			Read(File.ReadAllLines(path));
			if (!string.IsNullOrEmpty(customPath) && File.Exists(customPath))
				Read(File.ReadAllLines(customPath));
		}

		/// <summary>
		/// The tag of a marker; a leading "+" (nested character style) is ignored. A range marker
		/// such as "tc1-2" takes the tag of its first marker ("tc1"). Any other marker the stylesheet
		/// does not hold gets a tag of unknown style.
		/// </summary>
		public ScrTag GetTag(string marker)
		{
			if (marker == null)
				throw new ArgumentNullException(nameof(marker));
			if (marker.StartsWith("+", StringComparison.Ordinal))
				marker = marker.Substring(1);
			lock (syncHandle)
			{
				if (tags.TryGetValue(marker, out ScrTag tag))
					return tag;
				Match match = rangeMarkerRegex.Match(marker);
				if (match.Success && tags.TryGetValue(match.Groups["base"].Value + match.Groups["first"].Value, out tag))
					return tag;
				tag = new ScrTag(marker);
				tags[marker] = tag;
				return tag;
			}
		}

		/// <summary>
		/// The attribute that the short form "|value" of a marker sets, or null when it has none.
		/// </summary>
		public string GetDefaultAttribute(string marker)
		{
			return GetTag(marker).DefaultAttribute;
		}

		/// <summary>
		/// The marker of a table cell spanning several columns: "tc1" over 2 columns is "tc1-2".
		/// </summary>
		public static string RangeMarker(string marker, string columnSpan)
		{
			Match match = Regex.Match(marker, @"^(?<base>.*?)(?<first>\d+)$");
			if (!match.Success || !int.TryParse(columnSpan, NumberStyles.Integer, CultureInfo.InvariantCulture, out int span)
				|| span <= 1)
			{
				return marker;
			}
			int first = int.Parse(match.Groups["first"].Value, CultureInfo.InvariantCulture);
			return marker + "-" + (first + span - 1).ToString(CultureInfo.InvariantCulture);
		}

		private void Read(string[] lines)
		{
			ScrTag tag = null;
			foreach (string rawLine in lines)
			{
				string line = rawLine.Trim();
				if (!line.StartsWith("\\", StringComparison.Ordinal))
					continue; // blank lines and comments
				int space = line.IndexOfAny(new[] { ' ', '\t' });
				string key = (space < 0 ? line.Substring(1) : line.Substring(1, space - 1)).ToLowerInvariant();
				string value = space < 0 ? "" : line.Substring(space + 1).Trim();
				if (key == "marker")
				{
					tag = new ScrTag(value);
					tags[value] = tag;
					continue;
				}
				if (tag != null)
					SetProperty(tag, key, value);
			}
		}

		private static void SetProperty(ScrTag tag, string key, string value)
		{
			switch (key)
			{
			case "name":
				tag.Name = value;
				break;
			case "endmarker":
				tag.Endmarker = value;
				break;
			case "texttype":
				tag.TextType = ParseTextType(value);
				break;
			case "styletype":
				tag.StyleType = ParseStyleType(value);
				break;
			case "textproperties":
				foreach (string property in Split(value))
					tag.TextProperties.Add(property.ToLowerInvariant());
				break;
			case "occursunder":
				tag.OccursUnder.AddRange(Split(value));
				break;
			case "attributes":
				tag.Attributes.AddRange(Split(value));
				break;
			case "fontname":
				tag.RawFontname = value;
				break;
			case "fontsize":
				tag.RawFontSize = ParseInt(value);
				break;
			case "color":
				tag.RawColor = ParseInt(value);
				break;
			case "bold":
				tag.RawBold = ParseFlag(value);
				break;
			case "italic":
				tag.RawItalic = ParseFlag(value);
				break;
			case "superscript":
				tag.RawSuperscript = ParseFlag(value);
				break;
			case "subscript":
				tag.RawSubscript = ParseFlag(value);
				break;
			case "underline":
				tag.RawUnderline = ParseFlag(value);
				break;
			case "smallcaps":
				tag.RawSmallCaps = ParseFlag(value);
				break;
			case "justification":
				tag.RawJustificationType = ParseJustification(value);
				break;
			case "firstlineindent":
				tag.RawFirstLineIndent = ParseFloat(value);
				break;
			case "leftmargin":
				tag.RawLeftMargin = ParseFloat(value);
				break;
			case "rightmargin":
				tag.RawRightMargin = ParseFloat(value);
				break;
			case "spacebefore":
				tag.RawSpaceBefore = ParseInt(value);
				break;
			case "spaceafter":
				tag.RawSpaceAfter = ParseInt(value);
				break;
			case "linespacing":
				tag.RawLineSpacing = ParseFloat(value);
				break;
			}
		}

		private static string[] Split(string value)
		{
			return value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private static ScrTextType ParseTextType(string value)
		{
			switch (value.ToLowerInvariant())
			{
			case "title":
				return ScrTextType.scTitle;
			case "section":
				return ScrTextType.scSection;
			case "versetext":
				return ScrTextType.scVerseText;
			default:
				return ScrTextType.scOther;
			}
		}

		private static ScrStyleType ParseStyleType(string value)
		{
			switch (value.ToLowerInvariant())
			{
			case "paragraph":
				return ScrStyleType.scParagraphStyle;
			case "character":
				return ScrStyleType.scCharacterStyle;
			case "note":
				return ScrStyleType.scNoteStyle;
			case "milestone":
				return ScrStyleType.scMilestone;
			default:
				return ScrStyleType.scUnknownStyle;
			}
		}

		private static ScrJustificationType? ParseJustification(string value)
		{
			switch (value.ToLowerInvariant())
			{
			case "left":
				return ScrJustificationType.scLeft;
			case "center":
				return ScrJustificationType.scCenter;
			case "right":
				return ScrJustificationType.scRight;
			case "both":
				return ScrJustificationType.scBoth;
			default:
				return null;
			}
		}

		private static bool ParseFlag(string value)
		{
			return value != "-";
		}

		private static int? ParseInt(string value)
		{
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : (int?)null;
		}

		private static float? ParseFloat(string value)
		{
			return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result)
				? result : (float?)null;
		}

		/// <summary>The tags of all markers of the stylesheet.</summary>
		public IEnumerable<ScrTag> Tags
		{
			get
			{
				lock (syncHandle)
					return tags.Values.ToList();
			}
		}
	}
}
