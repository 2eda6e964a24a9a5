namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// What a study-bible addition does to the base text.
	/// </summary>
	public enum ModificationType
	{
		/// <summary>Inserts USFM (a note, usually) at the attachment.</summary>
		AddUsfm,
		/// <summary>Inserts a sidebar (\esb ... \esbe) at the attachment.</summary>
		AddSidebar,
		/// <summary>Inserts paragraphs (e.g. headings) at the attachment.</summary>
		AddParagraph,
		/// <summary>Hides the attached paragraph (its marker and its text).</summary>
		HideParagraph,
		/// <summary>Replaces the attached paragraph by the USFM.</summary>
		ReplaceParagraph,
		/// <summary>Hides the attached note.</summary>
		HideNote,
		/// <summary>Replaces the attached note by the USFM.</summary>
		ReplaceNote
	}
}
