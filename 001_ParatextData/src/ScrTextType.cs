namespace Paratext.Data
{
	/// <summary>
	/// The kind of text a stylesheet marker holds (\TextType in a stylesheet).
	/// </summary>
	public enum ScrTextType
	{
		/// <summary>Any text that is not a title, a section heading or verse text.</summary>
		scOther,
		/// <summary>A book title.</summary>
		scTitle,
		/// <summary>A section heading.</summary>
		scSection,
		/// <summary>The text of the verses.</summary>
		scVerseText
	}
}
