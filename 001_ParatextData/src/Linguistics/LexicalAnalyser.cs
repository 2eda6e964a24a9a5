using System.Collections.Generic;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Splits text into lexemes: the analyses known for a word, and the lexeme clusters found in
	/// a text. The host supplies the analyser that fits its lexicon.
	/// </summary>
	public abstract class LexicalAnalyser
	{
		/// <summary>
		/// The known analyses of the given word (or phrase).
		/// </summary>
		public abstract IEnumerable<WordAnalysis> GetWordAnalyses(string word);

		/// <summary>
		/// The lexeme clusters found in the given text, each with its range in the text; clusters
		/// that are only guesses have IsGuess set.
		/// </summary>
		public abstract IEnumerable<LexemeCluster> AnalyseText(string text, bool includeGuesses);
	}
}
