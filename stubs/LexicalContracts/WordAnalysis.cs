// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// An analysis of a word as an ordered series of lexemes.
	/// </summary>
	public interface WordAnalysis : IEnumerable<Lexeme>
	{
		/// <summary>The word.</summary>
		string Word { get; }

		/// <summary>The lexeme at a position.</summary>
		Lexeme this[int index] { get; }

		/// <summary>The number of lexemes.</summary>
		int Length { get; }
	}
}
