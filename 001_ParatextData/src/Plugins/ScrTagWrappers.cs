using System;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// This abstract class wraps a <see cref="ScrTag"/> to implement the essential members of
	/// <see cref="ICoreStyledMarkerInfo"/>.
	/// </summary>
	internal abstract class CoreScrTagWrapper : ICoreStyledMarkerInfo
	{
		/// <summary>
		/// The ScrTag.
		/// </summary>
		protected readonly ScrTag tag;

		/// <summary>
		/// Creates a new instance of a ScrTagWrapper.
		/// </summary>
		protected CoreScrTagWrapper(ScrTag tag)
		{
			// The tag is held, not copied, so every property reads the tag's current raw values.
			this.tag = tag;
		}

		/// <summary>
		/// Gets the style name that this marker is presented in the pulldown menu.
		/// </summary>
		public string Name => tag.Name;

		/// <summary>
		/// Gets the USFM style tag without the backslash.
		/// </summary>
		public string Marker => tag.Marker;

		/// <summary>
		/// Gets the font family to use with this style. May be null.
		/// </summary>
		public string FontFamily => tag.RawFontname;

		/// <summary>
		/// Gets the font size (in points) to use with this style.
		/// May return null to indicate that the size is context sensitive and no particular size has been set for
		/// this style.
		/// </summary>
		public int? FontSize => tag.RawFontSize;

		/// <summary>
		/// Gets the font color to use with this style (null when indeterminate).
		/// This color is specified as a full 32 bit ARGB number corresponding to the hex string #AARRGGBB. 
		/// The first eight bits define an alpha channel to be ignored.  The last three 
		/// bytes (24 bits) define the color as follows:
		/// R = 2nd byte  G = 3rd byte  B = 4th byte
		/// Note that the leading 0x is a flag indicating to the parser that what follows is a hexadecimal number.
		/// The hex digits can be uppercase and/or lowercase.
		/// </summary>
		public ArgbColor? ArgbColor => tag.RawColor == null ? (ArgbColor?)null : new ArgbColor(tag.Color.ARGB);

		/// <summary>
		/// Gets a value indicating whether bold (may be tri-state).
		/// </summary>
		public bool? Bold => tag.RawBold;

		/// <summary>
		/// Gets a value indicating whether italic (may be tri-state).
		/// </summary>
		public bool? Italic => tag.RawItalic;

		/// <summary>
		/// Gets a value indicating whether superscript (may be tri-state).
		/// </summary>
		public bool? Superscript => tag.RawSuperscript;

		/// <summary>
		/// Gets a value indicating whether subscript (may be tri-state).
		/// </summary>
		public bool? Subscript => tag.RawSubscript;

		/// <summary>
		/// Gets a value indicating whether underline (may be tri-state).
		/// </summary>
		public bool? Underline => tag.RawUnderline;

		/// <summary>
		/// Gets a value indicating whether small-caps (may be tri-state).
		/// </summary>
		public bool? SmallCaps => tag.RawSmallCaps;
	}

	/// <summary>
	/// This class wraps a <see cref="ScrTag"/> to implement the essential members of
	/// <see href="ICoreCharacterMarkerInfo"/>.
	/// </summary>
	internal class CoreCharacterTagWrapper : CoreScrTagWrapper, ICoreCharacterMarkerInfo
	{
		/// <summary>
		/// Creates a new instance of a CharacterTagWrapper.
		/// </summary>
		public CoreCharacterTagWrapper(ScrTag tag) : base(tag)
		{
		}

		/// <summary>
		/// Gets the USFM style tag, without the backslash, that ends this style  
		/// </summary>
		public string EndMarker => tag.Endmarker;
	}

	/// <summary>
	/// This class wraps a <see cref="ScrTag"/> to implement the essential members of
	/// <see href="ICoreNoteMarkerInfo"/>.
	/// </summary>
	internal class CoreNoteTagWrapper : CoreCharacterTagWrapper, ICoreNoteMarkerInfo
	{
		/// <summary>
		/// Creates a new instance of a CoreNoteTagWrapper.
		/// </summary>
		public CoreNoteTagWrapper(ScrTag tag) : base(tag)
		{
		}
	}

	/// <summary>
	/// This class wraps a <see cref="ScrTag"/> to implement the essential members of
	/// <see href="ParagraphTagInfo"/>.
	/// </summary>
	internal class CoreParagraphTagWrapper : CoreScrTagWrapper, ICoreParagraphMarkerInfo
	{
		/// <summary>
		/// Creates a new instance of a ParagraphTagWrapper.
		/// </summary>
		public CoreParagraphTagWrapper(ScrTag tag) : base(tag)
		{
		}

		/// <summary>
		/// Gets the justification.
		/// May return null to indicate that the justification is context sensitive and
		/// no specific justification has been set for this style.
		/// </summary>
		public Justification? Justification => tag.RawJustificationType?.Convert();

		/// <summary>
		/// Gets the first line indent (in points).
		/// May return null to indicate that the indent is context sensitive and
		/// no particular indent has been set for this style.
		/// </summary>
		public float? FirstLineIndent => tag.RawFirstLineIndent == null ? (float?)null :
			tag.RawFirstLineIndent.Value;

		/// <summary>
		/// Gets the left margin (in points) to use with this style.
		/// May return null to indicate that the margin is context sensitive and
		/// no particular margin has been set for this style.
		/// </summary>
		public float? LeftMargin => tag.RawLeftMargin == null ? (float?)null :
			tag.RawLeftMargin.Value;

		/// <summary>
		/// Gets the right margin (in points) to use with this style.
		/// May return null to indicate that the margin is context sensitive and
		/// no particular margin has been set for this style.
		/// </summary>
		public float? RightMargin => tag.RawRightMargin == null ? (float?)null :
			tag.RawRightMargin.Value;

		/// <summary>
		/// Gets the space before, in points.
		/// </summary>
		public int? SpaceBefore => tag.RawSpaceBefore;

		/// <summary>
		/// Gets the space after, in points. Will return null for tri-state (undefined).
		/// </summary>
		public int? SpaceAfter => tag.RawSpaceAfter;

		/// <summary>
		/// Gets the distance in points between lines.
		/// May return null to indicate that the line spacing is context sensitive and
		/// no particular line spacing has been set for this style.
		/// </summary>
		public float? LineSpacing => tag.RawLineSpacing == null ? (float?)null : tag.RawLineSpacing.Value;
	}
}
