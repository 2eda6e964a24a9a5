namespace Paratext.Data
{
	/// <summary>
	/// The kind of a USFM token.
	/// </summary>
	public enum UsfmTokenType
	{
		/// <summary>The book marker (\id) with the book code as its data.</summary>
		Book,
		/// <summary>A chapter marker with the chapter number as its data.</summary>
		Chapter,
		/// <summary>A verse marker with the verse number as its data.</summary>
		Verse,
		/// <summary>Text between markers.</summary>
		Text,
		/// <summary>A paragraph marker.</summary>
		Paragraph,
		/// <summary>A character style marker.</summary>
		Character,
		/// <summary>A note marker with the caller as its data.</summary>
		Note,
		/// <summary>An end marker (its marker ends with "*").</summary>
		End,
		/// <summary>A marker the stylesheet does not know.</summary>
		Unknown,
		/// <summary>The attributes of a character style ("|name=\"value\"" before the end marker).</summary>
		Attribute,
		/// <summary>The start of a milestone (\qt-s ...\*).</summary>
		Milestone,
		/// <summary>The end of a milestone (\qt-e ...\*).</summary>
		MilestoneEnd
	}
}
