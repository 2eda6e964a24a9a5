namespace Paratext.Data.DerivedTranslation
{
	/// <summary>
	/// The state of a verse of a derived translation compared with its base text.
	/// </summary>
	public enum TranslationStatus
	{
		/// <summary>Neither text has the verse.</summary>
		NotPresent,
		/// <summary>The base has the verse but no text in it.</summary>
		MissingBaseText,
		/// <summary>The base lacks the verse.</summary>
		MissingBaseVerse,
		/// <summary>Marked finished, but the base text has changed since.</summary>
		Outdated,
		/// <summary>Marked finished, and neither text has changed since.</summary>
		Finished,
		/// <summary>Not (or no longer) marked finished.</summary>
		Unfinished,
		/// <summary>The verse does not line up with a verse of the base.</summary>
		MismatchedVerses
	}
}
