using System.Collections.Generic;
using Paratext.Data.Languages;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// Gives the texts of a biblical term that the text filter searches: lemma, glosses, and the
	/// project's renderings and rendering notes.
	/// </summary>
	public class BiblicalTermTextProvider
	{
		private readonly ScrText scrText;

		/// <summary>
		/// Texts of terms for the project <paramref name="scrText"/>.
		/// </summary>
		public BiblicalTermTextProvider(ScrText scrText)
		{
			this.scrText = scrText;
		}

		/// <summary>Gets the lemma of the term.</summary>
		public string GetLemma(Term term)
		{
			return term.Lemma;
		}

		/// <summary>Gets the gloss of the term in the interface language.</summary>
		public string GetGloss(Term term)
		{
			return term.LocalGloss;
		}

		/// <summary>Gets the gloss of the term in another language (none when it has none).</summary>
		public string GetAdditionalGlosses(Term term, LanguageId languageId)
		{
			if (languageId == null)
				return null;
			return TermLocalizations.GetTermLocalizations(languageId.Id, null).GetTermLocalization(term.Id).Gloss;
		}

		/// <summary>Gets the project's renderings of the term.</summary>
		public IEnumerable<string> GetRenderings(Term term)
		{
			return TermRenderings.GetTermRenderings(scrText).GetRendering(term.Id).RenderingsEntries;
		}

		/// <summary>Gets the project's rendering notes (description) of the term.</summary>
		public string GetNotes(Term term)
		{
			return TermRenderings.GetTermRenderings(scrText).GetRendering(term.Id).Notes;
		}
	}
}
