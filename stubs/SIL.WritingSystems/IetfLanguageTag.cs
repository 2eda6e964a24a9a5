// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SIL.WritingSystems
{
	/// <summary>
	/// Parses and builds IETF (BCP 47) language tags of the form
	/// language[-script][-region][-variant...][-x-private...]. Extended language subtags and
	/// extensions other than "x" are not accepted. A tag is valid when its language, script, region
	/// and variants are registered in <see cref="StandardSubtags"/>; private-use text is free.
	/// </summary>
	public static class IetfLanguageTag
	{
		/// <summary>
		/// Builds a tag from its parts (any may be empty except the language; variant may hold
		/// several variants and "x-" private-use text). The script is left out when it is the one
		/// the language implies, so "en" + "Latn" gives "en". False when the result isn't valid.
		/// </summary>
		public static bool TryCreate(string language, string script, string region, string variant, out string langTag)
		{
			langTag = null;
			string joined = Join(language, script, region, variant);
			if (!TryParse(joined, out string lang, out string scr, out string reg, out List<string> vars, out List<string> priv) ||
				!AreRegistered(lang, scr, reg, vars))
			{
				return false;
			}
			StandardSubtags.RegisteredLanguages.TryGet(lang, out LanguageSubtag languageSubtag);
			if (scr != "" && string.Equals(languageSubtag.ImpliedScript, scr, StringComparison.OrdinalIgnoreCase))
				scr = "";
			langTag = Join(lang, scr, reg, JoinVariants(vars, priv));
			return true;
		}

		/// <summary>
		/// True when the tag is well formed and its language, script, region and variants are
		/// registered.
		/// </summary>
		public static bool IsValid(string langTag)
		{
			return TryParse(langTag, out string lang, out string script, out string region, out List<string> variants, out _) &&
				AreRegistered(lang, script, region, variants);
		}

		/// <summary>
		/// Splits a well-formed tag into its parts, each in canonical case; variants holds the
		/// variants and any private-use text, e.g. "fonipa-x-abc". The subtags need not be
		/// registered.
		/// </summary>
		public static bool TryGetParts(string langTag, out string language, out string script, out string region,
			out string variants)
		{
			variants = null;
			if (!TryParse(langTag, out language, out script, out region, out List<string> vars, out List<string> priv))
				return false;
			variants = JoinVariants(vars, priv);
			return true;
		}

		/// <summary>
		/// Gets the registered subtags of a valid tag. When the tag names no script, the script the
		/// language implies is given (null if none); the variants include one private-use subtag
		/// for each part after "x-".
		/// </summary>
		public static bool TryGetSubtags(string langTag, out LanguageSubtag languageSubtag, out ScriptSubtag scriptSubtag,
			out RegionSubtag regionSubtag, out IEnumerable<VariantSubtag> variantSubtags)
		{
			languageSubtag = null;
			scriptSubtag = null;
			regionSubtag = null;
			variantSubtags = null;
			if (!TryParse(langTag, out string lang, out string script, out string region, out List<string> vars, out List<string> priv) ||
				!AreRegistered(lang, script, region, vars))
			{
				return false;
			}
			StandardSubtags.RegisteredLanguages.TryGet(lang, out languageSubtag);
			if (script == "")
				script = languageSubtag.ImpliedScript;
			if (!string.IsNullOrEmpty(script))
				StandardSubtags.RegisteredScripts.TryGet(script, out scriptSubtag);
			if (region != "")
				StandardSubtags.RegisteredRegions.TryGet(region, out regionSubtag);
			var list = new List<VariantSubtag>();
			foreach (string v in vars)
			{
				StandardSubtags.RegisteredVariants.TryGet(v, out VariantSubtag variant);
				list.Add(variant);
			}
			list.AddRange(priv.Select(p => new VariantSubtag(p, p)));
			variantSubtags = list;
			return true;
		}

		/// <summary>
		/// True when the tag names no script and its language implies one (e.g. "en", which means
		/// Latin script).
		/// </summary>
		public static bool IsScriptImplied(string langTag)
		{
			return TryParse(langTag, out string lang, out string script, out _, out _, out _) && script == "" &&
				StandardSubtags.RegisteredLanguages.TryGet(lang, out LanguageSubtag language) && language.ImpliedScript != null;
		}

		/// <summary>
		/// True when the language, script, region and variants are all registered (private-use
		/// ranges included).
		/// </summary>
		private static bool AreRegistered(string language, string script, string region, List<string> variants)
		{
			return StandardSubtags.RegisteredLanguages.TryGet(language, out _) &&
				(script == "" || StandardSubtags.RegisteredScripts.TryGet(script, out _)) &&
				(region == "" || StandardSubtags.RegisteredRegions.TryGet(region, out _)) &&
				variants.All(v => StandardSubtags.RegisteredVariants.TryGet(v, out _));
		}

		/// <summary>
		/// Parses a well-formed tag: language of 2-3 letters, optional 4-letter script, optional
		/// 2-letter or 3-digit region, variants of 5-8 characters (or 4 starting with a digit), and
		/// after "x" one or more private-use parts of 1-8 letters or digits. Empty parts come back
		/// as "", lists as empty lists.
		/// </summary>
		private static bool TryParse(string langTag, out string language, out string script, out string region,
			out List<string> variants, out List<string> privateUse)
		{
			language = "";
			script = "";
			region = "";
			variants = new List<string>();
			privateUse = new List<string>();
			if (string.IsNullOrEmpty(langTag))
				return false;
			string[] parts = langTag.Split('-');
			int i = 0;
			if (!(parts[i].Length is 2 or 3) || !parts[i].All(char.IsAsciiLetter))
				return false;
			language = parts[i++].ToLowerInvariant();
			if (i < parts.Length && parts[i].Length == 4 && parts[i].All(char.IsAsciiLetter))
			{
				script = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1).ToLowerInvariant();
				i++;
			}
			if (i < parts.Length && ((parts[i].Length == 2 && parts[i].All(char.IsAsciiLetter)) ||
				(parts[i].Length == 3 && parts[i].All(char.IsAsciiDigit))))
			{
				region = parts[i++].ToUpperInvariant();
			}
			while (i < parts.Length && IsVariant(parts[i]))
			{
				string variant = parts[i++].ToLowerInvariant();
				if (variants.Contains(variant))
					return false;
				variants.Add(variant);
			}
			if (i < parts.Length && parts[i].Equals("x", StringComparison.OrdinalIgnoreCase))
			{
				i++;
				if (i == parts.Length)
					return false;
				for (; i < parts.Length; i++)
				{
					if (parts[i].Length < 1 || parts[i].Length > 8 || !parts[i].All(char.IsAsciiLetterOrDigit))
						return false;
					privateUse.Add(parts[i]);
				}
			}
			return i == parts.Length;
		}

		private static bool IsVariant(string part)
		{
			if (!part.All(char.IsAsciiLetterOrDigit))
				return false;
			return (part.Length >= 5 && part.Length <= 8) || (part.Length == 4 && char.IsAsciiDigit(part[0]));
		}

		/// <summary>
		/// The variants and private-use parts as they stand in a tag, e.g. "fonipa-x-abc".
		/// </summary>
		private static string JoinVariants(List<string> variants, List<string> privateUse)
		{
			var parts = new List<string>(variants);
			if (privateUse.Count > 0)
			{
				parts.Add("x");
				parts.AddRange(privateUse);
			}
			return string.Join("-", parts);
		}

		/// <summary>
		/// Joins the non-empty parts with hyphens.
		/// </summary>
		internal static string Join(string language, string script, string region, string variants)
		{
			var s = new StringBuilder(language);
			foreach (string part in new[] { script, region, variants })
			{
				if (!string.IsNullOrEmpty(part))
					s.Append('-').Append(part);
			}
			return s.ToString();
		}
	}
}
