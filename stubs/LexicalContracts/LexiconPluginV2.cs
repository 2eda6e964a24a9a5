// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// A plug-in giving access to an outside lexical project (version 2).
	/// </summary>
	public interface LexiconPluginV2 : IDisposable
	{
		/// <summary>Lets the user choose a lexical project; false if none was chosen.</summary>
		bool ChooseLexicalProject(out string projectId);

		/// <summary>Checks a lexical project for a language.</summary>
		LexicalProjectValidationResult ValidateLexicalProject(string projectId, string langId);

		/// <summary>The lexicon of a lexical project.</summary>
		LexiconV2 GetLexicon(string scrTextName, string projectId, string langId);

		/// <summary>The word analyses of a lexical project.</summary>
		WordAnalysesV2 GetWordAnalyses(string scrTextName, string projectId, string langId);
	}
}
