// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// A store of word analyses (version 2).
	/// </summary>
	public interface WordAnalysesV2
	{
		/// <summary>Creates an analysis (without adding it).</summary>
		WordAnalysisV2 CreateWordAnalysis(string word, IEnumerable<Lexeme> lexemes);

		/// <summary>The analyses of a word.</summary>
		IEnumerable<WordAnalysisV2> GetWordAnalyses(string word);

		/// <summary>Adds an analysis.</summary>
		void AddWordAnalysis(WordAnalysisV2 lexemes);

		/// <summary>Removes an analysis.</summary>
		void RemoveWordAnalysis(WordAnalysisV2 lexemes);

		/// <summary>All analyses.</summary>
		IEnumerable<WordAnalysisV2> WordAnalyses { get; }

		/// <summary>Saves the analyses.</summary>
		void Save();
	}
}
