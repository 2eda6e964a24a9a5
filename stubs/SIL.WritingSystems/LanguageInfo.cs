// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.
using System.Collections.Generic;

namespace SIL.WritingSystems
{
	/// <summary>
	/// One language (or language and script) found by <see cref="LanguageLookup"/>: its tag and
	/// the names it is known by.
	/// </summary>
	public class LanguageInfo
	{
		internal LanguageInfo(string languageTag, IList<string> names, bool isMacroLanguage)
		{
			LanguageTag = languageTag;
			Names = names;
			IsMacroLanguage = isMacroLanguage;
		}

		/// <summary>
		/// The tag, e.g. "fr" or "sr-Latn".
		/// </summary>
		public string LanguageTag { get; }

		/// <summary>
		/// The names of the language, the most common first.
		/// </summary>
		public IList<string> Names { get; }

		/// <summary>
		/// The name to show for the language: the first of its names.
		/// </summary>
		public string DesiredName => Names[0];

		/// <summary>
		/// True when the language is a macrolanguage (e.g. "ar", "zh").
		/// </summary>
		public bool IsMacroLanguage { get; }
	}
}
