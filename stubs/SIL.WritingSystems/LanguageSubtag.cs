// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.

namespace SIL.WritingSystems
{
	/// <summary>
	/// A registered language code with its three-letter (ISO 639-3) form.
	/// </summary>
	public class LanguageSubtag : Subtag
	{
		internal LanguageSubtag(string code, string name, string iso3Code, string impliedScript, bool isMacroLanguage)
			: base(code, name)
		{
			Iso3Code = iso3Code;
			ImpliedScript = impliedScript;
			IsMacroLanguage = isMacroLanguage;
		}

		/// <summary>
		/// The ISO 639-3 code: "eng" for "en", the code itself for three-letter codes.
		/// </summary>
		public string Iso3Code { get; }

		/// <summary>
		/// The script a tag of this language means when it names none (its suppress-script), or null.
		/// </summary>
		internal string ImpliedScript { get; }

		/// <summary>
		/// True for a macrolanguage (e.g. "zh", "ar", "sw").
		/// </summary>
		internal bool IsMacroLanguage { get; }
	}
}
