using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Resolves the lexical project a project is associated with into a lexicon and word analyses.
	/// </summary>
	public interface AssociatedProjectManager
	{
		/// <summary>
		/// The lexicon of the lexical project associated with the project; null if none is configured.
		/// </summary>
		LexiconV2 GetAssociatedLexicon(ScrText scrText);

		/// <summary>
		/// Whether the associated lexical project is valid for the language and, if so, the plug-in
		/// that gives its lexicon.
		/// </summary>
		LexicalProjectValidationResult IsValidDB(AssociatedLexicalProject alp, string langID,
			out LexiconPluginV2 lexiconPlugin);

		/// <summary>
		/// True if the associated lexical project is valid and can be used for the language.
		/// </summary>
		bool IsAvailableDB(AssociatedLexicalProject alp, string langID);

		/// <summary>
		/// The word analyses of the lexical project associated with the project; null if none is
		/// configured.
		/// </summary>
		WordAnalysesV2 GetAssociatedWordAnalyses(ScrText scrText);
	}
}
