namespace Paratext.Data
{
	/// <summary>
	/// The kind of text a <see cref="ParatextTextToken"/> holds.
	/// </summary>
	public enum TextType
	{
		/// <summary>Verse text.</summary>
		Verse,
		/// <summary>Text in a note.</summary>
		Note,
		/// <summary>A section heading.</summary>
		Section,
		/// <summary>Any other text (titles, introductions...).</summary>
		Other,
		/// <summary>A chapter number.</summary>
		ChapterNumber,
		/// <summary>A verse number.</summary>
		VerseNumber
	}
}
