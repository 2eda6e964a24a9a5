using System.Collections.Generic;

namespace Paratext.Data
{
	/// <summary>
	/// One marker of a stylesheet: its name, kinds of text and style, end marker, where it may
	/// occur, its attributes and its formatting. The Raw* values are null where the stylesheet
	/// does not set them.
	/// </summary>
	public sealed class ScrTag
	{
		internal ScrTag(string marker)
		{
			Marker = marker;
			TextType = ScrTextType.scOther;
			StyleType = ScrStyleType.scUnknownStyle;
		}

		/// <summary>The marker without its backslash.</summary>
		public string Marker { get; }

		/// <summary>The name of the style (\Name).</summary>
		public string Name { get; internal set; }

		/// <summary>The end marker (\Endmarker), e.g. "f*", or null.</summary>
		public string Endmarker { get; internal set; }

		/// <summary>The kind of text (\TextType).</summary>
		public ScrTextType TextType { get; internal set; }

		/// <summary>The kind of style (\StyleType).</summary>
		public ScrStyleType StyleType { get; internal set; }

		/// <summary>The font (\Fontname).</summary>
		public string RawFontname { get; internal set; }

		/// <summary>The font size in points (\FontSize).</summary>
		public int? RawFontSize { get; internal set; }

		/// <summary>The color as a number (\Color).</summary>
		public int? RawColor { get; internal set; }

		/// <summary>Bold (\Bold).</summary>
		public bool? RawBold { get; internal set; }

		/// <summary>Italic (\Italic).</summary>
		public bool? RawItalic { get; internal set; }

		/// <summary>Superscript (\Superscript).</summary>
		public bool? RawSuperscript { get; internal set; }

		/// <summary>Subscript (\Subscript).</summary>
		public bool? RawSubscript { get; internal set; }

		/// <summary>Underline (\Underline).</summary>
		public bool? RawUnderline { get; internal set; }

		/// <summary>Small capitals (\Smallcaps).</summary>
		public bool? RawSmallCaps { get; internal set; }

		/// <summary>The justification (\Justification).</summary>
		public ScrJustificationType? RawJustificationType { get; internal set; }

		/// <summary>The first line indent (\FirstLineIndent).</summary>
		public float? RawFirstLineIndent { get; internal set; }

		/// <summary>The left margin (\LeftMargin).</summary>
		public float? RawLeftMargin { get; internal set; }

		/// <summary>The right margin (\RightMargin).</summary>
		public float? RawRightMargin { get; internal set; }

		/// <summary>The space before the paragraph (\SpaceBefore).</summary>
		public int? RawSpaceBefore { get; internal set; }

		/// <summary>The space after the paragraph (\SpaceAfter).</summary>
		public int? RawSpaceAfter { get; internal set; }

		/// <summary>The line spacing (\LineSpacing).</summary>
		public float? RawLineSpacing { get; internal set; }

		/// <summary>The text properties (\TextProperties), lower case: paragraph, publishable, nonpublishable,
		/// vernacular, nonvernacular, book, chapter, verse, note, ...</summary>
		internal HashSet<string> TextProperties { get; } = new HashSet<string>();

		/// <summary>The markers this one may occur under (\OccursUnder).</summary>
		internal List<string> OccursUnder { get; } = new List<string>();

		/// <summary>The attribute names (\Attributes); a "?" before a name marks it optional.</summary>
		internal List<string> Attributes { get; } = new List<string>();

		/// <summary>
		/// The attribute that the short form "|value" sets: the only required attribute, or null.
		/// </summary>
		internal string DefaultAttribute
		{
			get
			{
				string result = null;
				foreach (string attribute in Attributes)
				{
					if (attribute.StartsWith("?"))
						continue;
					if (result != null)
						return null;
					result = attribute;
				}
				return result;
			}
		}

		internal bool HasProperty(string property)
		{
			return TextProperties.Contains(property);
		}

		/// <summary>
		/// The marker and its style type.
		/// </summary>
		public override string ToString()
		{
			return Marker + " (" + StyleType + ")";
		}

		/// <summary>True when the style is bold.</summary>
		public bool Bold => RawBold == true;

		/// <summary>True when the style is italic.</summary>
		public bool Italic => RawItalic == true;

		/// <summary>The color (\Color); black when the stylesheet gives none.</summary>
		public ScrTagColor Color => new ScrTagColor(RawColor ?? 0);
	}
}
