using System;
using System.Collections.Generic;
using System.Linq;
using NetLoc;
using SIL.WritingSystems;

namespace Paratext.Data.Languages
{
	/// <summary>
	/// Extension and lookup helpers over the language data loaded from SIL.WritingSystems.
	/// </summary>
	public static class LanguageIdHelper
	{
		/// <summary>
		/// Both lookups are lazy so the language data is only loaded on first use, not when the
		/// class is first touched.
		/// </summary>
		private static readonly Lazy<LanguageLookup> languageLookup;
		private static readonly Lazy<List<LanguageInfo>> languageInfoList;

		static LanguageIdHelper()
		{
			// Passing false to LanguageLookup means ensureDefaultTags is off.
			languageLookup = new Lazy<LanguageLookup>(() => new LanguageLookup(false));
			languageInfoList = new Lazy<List<LanguageInfo>>(
				() => languageLookup.Value.SuggestLanguages("*").Where(info => !info.IsMacroLanguage).ToList()
			);
		}

		public static string GetUILanguageName(this LanguageId languageId)
		{
			string uiName = Localizer.Default.LanguageIdToFullName(languageId.Id);
			// The localizer hands back the id itself when it has no name for it, so that result
			// means "unknown" and the ISO 639 name is used instead.
			return (uiName != languageId.Id) ? uiName : languageId.Iso639Name;
		}

		public static LanguageId FromCommonLanguageName(string languageName)
		{
			// The search text is lowercased and stripped the same way as each candidate name, so
			// "Latin (Uni)" and "latin" compare equal.
			languageName = LanguageNameWithoutExtra(languageName);
			string result = null;
			bool foundDuplicateLanguage = false;
			foreach (LanguageInfo langInfo in languageLookup.Value.SuggestLanguages(languageName))
			{
				// This relies on the assumption that the first matching language (plus optionally script)
				// returned from this method is the most commonly-used entry for that language.
				// Checking SuggestLanguages with a basic LanguageInfo didn't work.
				if (!langInfo.LanguageTag.Equals(languageName, StringComparison.OrdinalIgnoreCase) &&
					!langInfo.Names.Any(n => LanguageNameWithoutExtra(n).Equals(languageName,
						StringComparison.OrdinalIgnoreCase)))
				{
					continue;
				}

				// Only a bare language tag, or language plus a four-letter script (dash at length
				// minus 5, e.g. "srm-Arab"), is accepted; tags with region or variant are skipped.
				int scriptCodeIndex = langInfo.LanguageTag.IndexOf('-');
				if (scriptCodeIndex == -1 || scriptCodeIndex + 5 == langInfo.LanguageTag.Length)
				{
					if (result != null)
					{
						// already a matching language. If both are only language-only, give up;
						// if the new one is one of these duplicate language-script codes, pretend we didn't see it.
						int existingScriptCodeIndex = result.IndexOf('-');
						if (existingScriptCodeIndex == -1 && scriptCodeIndex == -1)
							return null; // language-only lang has duplicate match, (e.g. 'srm' and 'srm-Arab')
						// A language-script match after a bare-language match is ignored, so the
						// bare language wins.
						if (scriptCodeIndex > 0 && existingScriptCodeIndex == -1)
							continue;
						// Reached when the earlier result had a script, or this is a bare code
						// after a scripted one; it is replaced and the match is flagged.
						foundDuplicateLanguage = true;
					}
					result = langInfo.LanguageTag;
				}
			}
			int scriptCodeSep = result?.IndexOf('-') ?? -1;
			// No match, or a scripted result that collided with another match, is treated as
			// ambiguous and gives null.
			if (result == null || (scriptCodeSep != -1) && foundDuplicateLanguage)
				return null;
			if (scriptCodeSep >= 0)
				return new LanguageId(result.Substring(0, scriptCodeSep), result.Substring(scriptCodeSep + 1), "", "", false);
			return new LanguageId(result, "", "", "", false);
		}

		/// <summary>
		/// Finds all languages available in the language lookup data that contain the search text
		/// entered by the user, either in one of their names or in their language tag. The entries are
		/// loaded from LanguageLookup in SIL.WritingSystems and turned into LanguageHelperInfo objects
		/// that have the language name and code. Languages whose desired name starts with the search text
		/// are returned first.
		/// </summary>
		public static IEnumerable<LanguageHelperInfo> FindAllLanguageMatches(string searchText)
		{
			// Matching is case-insensitive anyway; lowercasing only affects the exact-tag test's
			// input.
			searchText = searchText.ToLowerInvariant();
			// OrderByDescending on a bool puts true first, so languages whose desired name starts
			// with the search text come first while keeping the lookup's order within each group.
			foreach (LanguageInfo langInfo in languageInfoList.Value.OrderByDescending(l => l.DesiredName.StartsWith(searchText, StringComparison.OrdinalIgnoreCase)))
			{
				bool searchMatchedWholeCode = searchText.Equals(langInfo.LanguageTag, StringComparison.OrdinalIgnoreCase);
				if (searchMatchedWholeCode)
				{
					// An exact code match yields the first name here even if it does not contain
					// the search text.
					yield return new LanguageHelperInfo(langInfo.Names[0], langInfo.LanguageTag);
				}
				bool searchMatchedPartOfCode = langInfo.LanguageTag.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0;
				int i = -1;
				// i counts names in this sorted order, so i == 0 here is the first sorted name,
				// which may differ from Names[0] yielded above.
				foreach (string s in langInfo.Names.OrderByDescending(s => s.StartsWith(searchText, StringComparison.OrdinalIgnoreCase)))
				{

					i++;
					// When the search is part of the tag, every name of that language is listed.
					if (s.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0 || searchMatchedPartOfCode)
					{
						// don't allow the same name/code combination twice when the search is for an entire iso code,
						// otherwise it gets displayed twice in the language selection combo box
						if (!searchMatchedWholeCode || i > 0)
							yield return new LanguageHelperInfo(s, langInfo.LanguageTag);
					}
				}
			}
		}

		/// <summary>
		/// Gets a name that will be displayed in the UI for a specific language tag.
		///
		/// Formatted as: [Language Name] ([Language Tag])
		///
		/// Example: "Kriol Jamaican Creole (jam)"
		/// </summary>
		/// <param name="name">The name of the iso language</param>
		/// <param name="languageId">LanguageId of the desired language</param>
		/// <returns>Display name of a language. For use in the UI</returns>
		public static string GetDisplayLanguageName(string name, LanguageId languageId)
		{
			return languageId == null ? "" : (name ?? languageId.Iso639Name) + " (" + languageId.DisplayId + ")";
		}

		/// <summary>
		/// Gets the language name from a full language name. Strips off any extra text that is
		/// in parentheses or after " uni". This allows us to match up names like "Latin (Uni)"
		/// with "Latin".
		/// </summary>
		/// <param name="fullName">the full language name, perhaps with name written to signify its script 
		/// or other variable</param>
		/// <returns>the name without any other information</returns>
		private static string LanguageNameWithoutExtra(string fullName)
		{
			// Lowercased so callers can compare ordinally; the returned name is always lowercase.
			fullName = fullName.ToLowerInvariant();
			int openParen = fullName.IndexOf('(');
			if (openParen == -1)
				openParen = fullName.IndexOf(" uni", StringComparison.Ordinal);
			if (openParen == -1)
				openParen = fullName.IndexOf(" unicode", StringComparison.Ordinal);
			if (openParen != -1)
			{
				return fullName.Substring(0, openParen).Trim();
			}
			return fullName;
		}
	}

	/// <summary>
	/// Class containing the name and the code components of a language.
	/// </summary>
	public class LanguageHelperInfo
	{
		/// <summary>
		/// The Code component of this language object
		/// </summary>
		public string Code { get; private set; }

		/// <summary>
		/// The region component of this language object
		/// </summary>
		public string Region { get; private set; }

		/// <summary>
		/// The script component of this language object
		/// </summary>
		public string Script { get; private set; }

		/// <summary>
		/// The variant component of this language object.
		/// </summary>
		public string Variant { get; private set; }

		/// <summary>
		/// The iso639-3 code for this language
		/// </summary>
		public string Iso6393Code { get; private set; }

		/// <summary>
		/// The string that appears in the UI for this language.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Constructs a LanguageHelperInfo object from a language name and code
		/// </summary>
		/// <param name="name">Name of the language as it will appear in the language select
		/// combo box.</param>
		/// <param name="code"></param>
		public LanguageHelperInfo(string name, string code)
		{
			LanguageId langId = LanguageId.FromEthnologueCode(code);
			Code = langId.Code;
			Region = langId.Region;
			Script = langId.Script;
			Variant = langId.Variant;
			Name = name;
			// Two-letter codes are mapped to their ISO 639-3 code through the registered subtags;
			// longer codes are used as they are.
			LanguageSubtag subtag = code.Length < 3 ? StandardSubtags.RegisteredLanguages.FirstOrDefault(lang => lang.Code == code) : null;
			Iso6393Code = subtag != null ? subtag.Iso3Code : code;
		}
	}
}
