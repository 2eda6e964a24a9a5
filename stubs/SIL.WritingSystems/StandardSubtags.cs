// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SIL.WritingSystems
{
	/// <summary>
	/// The registry of language, script, region and variant subtags. This stand-in holds a small
	/// part of the IANA registry (the codes this project and its tests use) and the private-use
	/// ranges qaa..qtz, Qaaa..Qabx and QM..QZ.
	/// </summary>
	public static class StandardSubtags
	{
		private const string PrivateUseName = "Private use";

		// code, ISO 639-3 code, name, implied script ("" for none), macrolanguage?
		private static readonly (string Code, string Iso3, string Name, string Script, bool Macro)[] languages =
		{
			("en", "eng", "English", "Latn", false),
			("fr", "fra", "French", "Latn", false),
			("de", "deu", "German", "Latn", false),
			("es", "spa", "Spanish", "Latn", false),
			("pt", "por", "Portuguese", "Latn", false),
			("id", "ind", "Indonesian", "Latn", false),
			("la", "lat", "Latin", "Latn", false),
			("ru", "rus", "Russian", "Cyrl", false),
			("sr", "srp", "Serbian", "", false),
			("el", "ell", "Modern Greek (1453-)", "Grek", false),
			("he", "heb", "Hebrew", "Hebr", false),
			("hi", "hin", "Hindi", "Deva", false),
			("zh", "zho", "Chinese", "", true),
			("ar", "ara", "Arabic", "Arab", true),
			("sw", "swa", "Swahili (macrolanguage)", "Latn", true),
			("ms", "msa", "Malay (macrolanguage)", "Latn", true),
			("cmn", "cmn", "Mandarin Chinese", "", false),
			("yue", "yue", "Yue Chinese", "", false),
			("arb", "arb", "Standard Arabic", "Arab", false),
			("arz", "arz", "Egyptian Arabic", "Arab", false),
			("swh", "swh", "Swahili (individual language)", "Latn", false),
			("swc", "swc", "Congo Swahili", "Latn", false),
			("zsm", "zsm", "Standard Malay", "Latn", false),
			("grc", "grc", "Ancient Greek (to 1453)", "Grek", false),
			("hbo", "hbo", "Ancient Hebrew", "Hebr", false),
			("tpi", "tpi", "Tok Pisin", "Latn", false),
		};

		private static readonly (string Code, string Name)[] scripts =
		{
			("Latn", "Latin"),
			("Arab", "Arabic"),
			("Cyrl", "Cyrillic"),
			("Deva", "Devanagari (Nagari)"),
			("Grek", "Greek"),
			("Hebr", "Hebrew"),
			("Hans", "Han (Simplified variant)"),
			("Hant", "Han (Traditional variant)"),
			("Zxxx", "Code for unwritten documents"),
			("Zyyy", "Code for undetermined script"),
			("Zzzz", "Code for uncoded script"),
		};

		private static readonly (string Code, string Name)[] regions =
		{
			("US", "United States"),
			("GB", "United Kingdom"),
			("FR", "France"),
			("DE", "Germany"),
			("ES", "Spain"),
			("MX", "Mexico"),
			("BR", "Brazil"),
			("RU", "Russian Federation"),
			("CN", "China"),
			("TW", "Taiwan, Province of China"),
			("IN", "India"),
			("EG", "Egypt"),
			("SA", "Saudi Arabia"),
			("KE", "Kenya"),
			("TZ", "Tanzania, United Republic of"),
			("PG", "Papua New Guinea"),
			("001", "World"),
			("419", "Latin America and the Caribbean"),
		};

		private static readonly (string Code, string Name)[] variants =
		{
			("fonipa", "International Phonetic Alphabet"),
			("pinyin", "Pinyin romanization"),
			("1901", "Traditional German orthography"),
			("1996", "German orthography of 1996"),
			("polyton", "Polytonic Greek"),
			("monoton", "Monotonic Greek"),
			("valencia", "Valencian"),
		};

		/// <summary>
		/// The registered languages, then the private-use codes qaa..qtz.
		/// </summary>
		public static SubtagCollection<LanguageSubtag> RegisteredLanguages { get; } = new SubtagCollection<LanguageSubtag>(
			languages.Select(l => new LanguageSubtag(l.Code, l.Name, l.Iso3, l.Script == "" ? null : l.Script, l.Macro))
				.Concat(Range("qaa", "qtz").Select(c => new LanguageSubtag(c, PrivateUseName, c, null, false))));

		/// <summary>
		/// The registered scripts, then the private-use codes Qaaa..Qabx.
		/// </summary>
		public static SubtagCollection<ScriptSubtag> RegisteredScripts { get; } = new SubtagCollection<ScriptSubtag>(
			scripts.Select(s => new ScriptSubtag(s.Code, s.Name))
				.Concat(Range("Qaaa", "Qabx").Select(c => new ScriptSubtag(c, PrivateUseName))));

		/// <summary>
		/// The registered regions, then the private-use codes QM..QZ.
		/// </summary>
		public static SubtagCollection<RegionSubtag> RegisteredRegions { get; } = new SubtagCollection<RegionSubtag>(
			regions.Select(r => new RegionSubtag(r.Code, r.Name))
				.Concat(Range("QM", "QZ").Select(c => new RegionSubtag(c, PrivateUseName))));

		/// <summary>
		/// The registered variants.
		/// </summary>
		public static SubtagCollection<VariantSubtag> RegisteredVariants { get; } = new SubtagCollection<VariantSubtag>(
			variants.Select(v => new VariantSubtag(v.Code, v.Name)));

		/// <summary>
		/// Finds the language whose ISO 639-3 code is this one (any case), e.g. "eng" gives "en".
		/// </summary>
		public static bool TryGetLanguageFromIso3Code(string iso3Code, out LanguageSubtag language)
		{
			language = RegisteredLanguages.FirstOrDefault(l => string.Equals(l.Iso3Code, iso3Code, StringComparison.OrdinalIgnoreCase));
			return language != null;
		}

		/// <summary>
		/// The codes from first to last, counting the last characters as base-26 letters
		/// (e.g. "Qaaa".."Qabx"); all characters before them stay as in first.
		/// </summary>
		private static IEnumerable<string> Range(string first, string last)
		{
			char[] code = first.ToCharArray();
			while (true)
			{
				string s = new string(code);
				yield return s;
				if (s == last)
					yield break;
				int i = code.Length - 1;
				while (code[i] == 'z' || code[i] == 'Z')
				{
					code[i] = code[i] == 'z' ? 'a' : 'A';
					i--;
				}
				code[i]++;
			}
		}
	}
}
