using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Properties;

namespace Paratext.Data.Languages
{
	/// <summary>
	/// Helper class for finding the macrolanguage for another language
	/// </summary>
	public static class MacroLanguageHelper
	{
		private static readonly Dictionary<string, string> languageToMacroName;

		static MacroLanguageHelper()
		{
			languageToMacroName = new Dictionary<string, string>();
			// The resource is read as tab-separated lines with a header row skipped; column 0 is
			// the macrolanguage and column 1 the member language.
			foreach (var pair in Resources.macrolanguages.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Skip(1))
			{
				var parts = pair.Split('\t');
				// A later line for the same member language overwrites an earlier one.
				languageToMacroName[parts[1]] = parts[0];
			}
		}

		/// <summary>
		/// Gets the macrolanguage for the language code of the given language
		/// </summary>
		/// <returns>macrolanguage name, or null if there is none</returns>
		public static string GetMacroLanguage(LanguageId languageId)
		{
			if (languageId == null)
				return null;
			// Only the language code is looked up; script, region and variant play no part.
			if (languageToMacroName.TryGetValue(languageId.Code, out string macroLanguageName))
			{
				var macroLangId = new LanguageId(macroLanguageName, null, null, null, false);
				return macroLangId.Iso639Name;
			}

			return null;
		}
	}

}
