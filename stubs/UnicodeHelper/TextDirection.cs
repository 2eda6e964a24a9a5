// Stand-in for the UnicodeHelper library (not available here): only the members this project calls, written from its callers.

namespace UnicodeHelper
{
	/// <summary>
	/// The direction of a text, as given by its first strongly directional character.
	/// </summary>
	public enum TextDirection
	{
		/// <summary>No strongly directional character was found.</summary>
		Undetermined,
		/// <summary>Left to right (e.g. Latin, Cyrillic, Devanagari).</summary>
		LeftToRight,
		/// <summary>Right to left (e.g. Hebrew, Arabic, Syriac).</summary>
		RightToLeft
	}
}
