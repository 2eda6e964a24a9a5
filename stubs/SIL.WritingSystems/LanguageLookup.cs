// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SIL.WritingSystems
{
	/// <summary>
	/// Finds languages by name or tag. This stand-in knows the common and local names of the
	/// registered languages of <see cref="StandardSubtags"/> (private use excepted), and a few
	/// language-and-script entries.
	/// </summary>
	public class LanguageLookup
	{
		// tag, then its names, the most common first
		private static readonly string[][] entries =
		{
			new[] { "en", "English" },
			new[] { "fr", "French", "Français" },
			new[] { "de", "German", "Deutsch" },
			new[] { "es", "Spanish", "Español", "Castilian" },
			new[] { "pt", "Portuguese", "Português" },
			new[] { "id", "Indonesian", "Bahasa Indonesia" },
			new[] { "la", "Latin" },
			new[] { "ru", "Russian", "Русский" },
			new[] { "sr", "Serbian", "Српски" },
			new[] { "sr-Latn", "Serbian", "Srpski" },
			new[] { "el", "Greek", "Modern Greek", "Ελληνικά" },
			new[] { "he", "Hebrew", "עברית" },
			new[] { "hi", "Hindi", "हिन्दी" },
			new[] { "zh", "Chinese", "中文" },
			new[] { "zh-Hans", "Chinese (Simplified)" },
			new[] { "zh-Hant", "Chinese (Traditional)" },
			new[] { "cmn", "Mandarin Chinese", "Mandarin", "Putonghua" },
			new[] { "yue", "Cantonese", "Yue Chinese" },
			new[] { "ar", "Arabic", "العربية" },
			new[] { "arb", "Standard Arabic", "Modern Standard Arabic" },
			new[] { "arz", "Egyptian Arabic", "Masri" },
			new[] { "sw", "Swahili" },
			new[] { "swh", "Swahili", "Kiswahili" },
			new[] { "swc", "Congo Swahili" },
			new[] { "ms", "Malay" },
			new[] { "zsm", "Standard Malay", "Bahasa Malaysia" },
			new[] { "grc", "Ancient Greek", "Koine Greek" },
			new[] { "hbo", "Ancient Hebrew", "Biblical Hebrew" },
			new[] { "tpi", "Tok Pisin", "Pidgin" },
		};

		private readonly List<LanguageInfo> languages;

		/// <summary>
		/// Loads the language data. With ensureDefaultTags, a tag that names no script gets the
		/// script its language implies ("en" becomes "en-Latn").
		/// </summary>
		public LanguageLookup(bool ensureDefaultTags)
		{
			languages = new List<LanguageInfo>();
			foreach (string[] entry in entries)
			{
				string tag = entry[0];
				string code = tag.Split('-')[0];
				StandardSubtags.RegisteredLanguages.TryGet(code, out LanguageSubtag language);
				if (ensureDefaultTags && tag == code && language.ImpliedScript != null)
					tag += "-" + language.ImpliedScript;
				languages.Add(new LanguageInfo(tag, entry.Skip(1).ToList().AsReadOnly(), language.IsMacroLanguage));
			}
		}

		/// <summary>
		/// The languages whose tag or one of whose names contains the search text (ignoring case):
		/// exact tag matches first, then exact name matches, then names starting with the text, then
		/// the rest. "*" gives every language.
		/// </summary>
		public IEnumerable<LanguageInfo> SuggestLanguages(string searchString)
		{
			if (string.IsNullOrWhiteSpace(searchString))
				return Enumerable.Empty<LanguageInfo>();
			string text = searchString.Trim();
			if (text == "*")
				return languages.ToList();
			// OrderBy is stable, so languages of equal rank keep their list order.
			return languages.Select(info => (Info: info, Rank: Rank(info, text)))
				.Where(r => r.Rank >= 0)
				.OrderBy(r => r.Rank)
				.Select(r => r.Info)
				.ToList();
		}

		/// <summary>
		/// How well the language matches the text: 0 best, -1 not at all.
		/// </summary>
		private static int Rank(LanguageInfo info, string text)
		{
			if (info.LanguageTag.Equals(text, StringComparison.OrdinalIgnoreCase))
				return 0;
			if (info.Names.Any(n => n.Equals(text, StringComparison.OrdinalIgnoreCase)))
				return 1;
			if (info.Names.Any(n => n.StartsWith(text, StringComparison.OrdinalIgnoreCase)))
				return 2;
			if (info.Names.Any(n => n.Contains(text, StringComparison.OrdinalIgnoreCase)) ||
				info.LanguageTag.Contains(text, StringComparison.OrdinalIgnoreCase))
			{
				return 3;
			}
			return -1;
		}
	}
}
