// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// A store of word analyses.
	/// </summary>
	public interface WordAnalyses
	{
		/// <summary>Creates an analysis (without adding it).</summary>
		WordAnalysis CreateWordAnalysis(string word, IEnumerable<Lexeme> lexemes);

		/// <summary>The analyses of a word.</summary>
		IEnumerable<WordAnalysis> GetWordAnalyses(string word);

		/// <summary>Adds an analysis.</summary>
		void AddWordAnalysis(WordAnalysis lexemes);

		/// <summary>Removes an analysis.</summary>
		void RemoveWordAnalysis(WordAnalysis lexemes);

		/// <summary>All analyses.</summary>
		IEnumerable<WordAnalysis> WordAnalyses { get; }

		/// <summary>Saves the analyses.</summary>
		void Save();
	}
}
