using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NetLoc;
using PtxUtils;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// The glosses and notes of the biblical terms, and the names of their categories and semantic
	/// domains, in one interface language. They are read from
	/// Terms/Localization/BiblicalTerms_{language}.xml under the installation folder; a language
	/// without a file has none, and every lookup then falls back to the fallback language.
	/// </summary>
	[XmlRoot("BiblicalTermsLocalizations")]
	public sealed class TermLocalizations
	{
		private static readonly Dictionary<string, TermLocalizations> cache = new Dictionary<string, TermLocalizations>();
		private TermLocalizations fallback;
		private Dictionary<string, TermLocalization> termsById;

		/// <summary>
		/// Gets or sets the language id of these localizations.
		/// </summary>
		[XmlAttribute("Language")]
		public string Language { get; set; }

		/// <summary>Names of the categories (Id = category id, Gloss = name)</summary>
		[XmlArray("Categories"), XmlArrayItem("Localization")]
		public List<TermLocalization> Categories { get; set; } = new List<TermLocalization>();

		/// <summary>Names of the semantic domains (Id = domain, Gloss = name)</summary>
		[XmlArray("Domains"), XmlArrayItem("Localization")]
		public List<TermLocalization> Domains { get; set; } = new List<TermLocalization>();

		/// <summary>Glosses and notes of the terms (Id = term id)</summary>
		[XmlArray("Terms"), XmlArrayItem("Localization")]
		public List<TermLocalization> Terms { get; set; } = new List<TermLocalization>();

		/// <summary>
		/// Gets the localizations of the interface language (falling back to English).
		/// </summary>
		public static TermLocalizations Localizations =>
			GetTermLocalizations(Localizer.Default.LanguageId, "en");

		/// <summary>
		/// Gets the localizations of <paramref name="languageId"/>; terms it does not localize
		/// take those of <paramref name="fallbackLanguageId"/>.
		/// </summary>
		/// <exception cref="ArgumentException">No language given</exception>
		public static TermLocalizations GetTermLocalizations(string languageId, string fallbackLanguageId)
		{
			if (string.IsNullOrEmpty(languageId))
				throw new ArgumentException("A language must be given for term localizations", nameof(languageId));

			TermLocalizations locs = Load(languageId);
			if (!string.IsNullOrEmpty(fallbackLanguageId) && fallbackLanguageId != languageId)
				locs = new TermLocalizations
				{
					Language = languageId,
					Categories = locs.Categories,
					Domains = locs.Domains,
					Terms = locs.Terms,
					fallback = Load(fallbackLanguageId)
				};
			return locs;
		}

		private static TermLocalizations Load(string languageId)
		{
			lock (cache)
			{
				if (!cache.TryGetValue(languageId, out TermLocalizations locs))
				{
					string path = Path.Combine(Platform.BaseDirectory, "Terms", "Localization", "BiblicalTerms_" + languageId + ".xml");
					locs = (File.Exists(path) ? Memento.GetXml<TermLocalizations>(path) : null) ?? new TermLocalizations();
					locs.Language = languageId;
					cache[languageId] = locs;
				}
				return locs;
			}
		}

		/// <summary>
		/// Gets the localization of the term <paramref name="termId"/>; an empty one (no gloss,
		/// no notes) when no language has it.
		/// </summary>
		public TermLocalization GetTermLocalization(string termId)
		{
			if (termsById == null)
				termsById = Terms.GroupBy(t => t.Id).ToDictionary(g => g.Key, g => g.First());
			if (termsById.TryGetValue(termId.Normalize(), out TermLocalization loc) && !string.IsNullOrEmpty(loc.Gloss))
				return loc;
			return fallback?.GetTermLocalization(termId) ?? loc ?? new TermLocalization { Id = termId };
		}

		/// <summary>
		/// Gets the name of a category; the id itself when no language has one.
		/// </summary>
		public string GetCategoryLocalization(string categoryId)
		{
			return Categories.FirstOrDefault(c => c.Id == categoryId)?.Gloss ??
				fallback?.GetCategoryLocalization(categoryId) ?? categoryId;
		}

		/// <summary>
		/// Gets the name of a semantic domain; the domain itself when no language has one.
		/// </summary>
		public string GetDomainLocalization(string domain)
		{
			return Domains.FirstOrDefault(d => d.Id == domain)?.Gloss ??
				fallback?.GetDomainLocalization(domain) ?? domain;
		}
	}
}
