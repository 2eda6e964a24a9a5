namespace Paratext.Data
{
	/// <summary>
	/// The kind of style a stylesheet marker is (\StyleType in a stylesheet).
	/// </summary>
	public enum ScrStyleType
	{
		/// <summary>A marker the stylesheet does not hold.</summary>
		scUnknownStyle,
		/// <summary>A paragraph style.</summary>
		scParagraphStyle,
		/// <summary>A character style.</summary>
		scCharacterStyle,
		/// <summary>A note (footnote, cross reference).</summary>
		scNoteStyle,
		/// <summary>A milestone (\qt-s ...\*).</summary>
		scMilestone
	}
}
