namespace Paratext.Data.Terms
{
	/// <summary>
	/// What the text filter of the biblical terms list searches.
	/// </summary>
	public enum TextFilterType
	{
		/// <summary>The gloss in the interface language</summary>
		Gloss,
		/// <summary>The gloss in another language</summary>
		OtherGloss,
		/// <summary>The Greek term</summary>
		TermGreek,
		/// <summary>The Hebrew term</summary>
		TermHebrew,
		/// <summary>A term of another language</summary>
		TermOther,
		/// <summary>The project's renderings</summary>
		Renderings,
		/// <summary>The rendering descriptions (notes)</summary>
		Notes,
		/// <summary>The glossary entries</summary>
		Glossary
	}
}
