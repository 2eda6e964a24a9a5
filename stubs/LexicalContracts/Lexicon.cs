// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// A lexicon (version 1).
	/// </summary>
	public interface Lexicon
	{
		/// <summary>Raised when a lexeme is added.</summary>
		event LexemeAddedEventHandler LexemeAdded;

		/// <summary>Raised when a sense is added.</summary>
		event LexiconSenseAddedEventHandler LexiconSenseAdded;

		/// <summary>Raised when a gloss is added.</summary>
		event LexiconGlossAddedEventHandler LexiconGlossAdded;

		/// <summary>All lexemes.</summary>
		IEnumerable<Lexeme> Lexemes { get; }

		/// <summary>The lexeme with an identifier; null if none.</summary>
		Lexeme this[string id] { get; }

		/// <summary>Creates a lexeme (without adding it).</summary>
		Lexeme CreateLexeme(LexemeType type, string lexicalForm);

		/// <summary>Adds a lexeme.</summary>
		void AddLexeme(Lexeme lexeme);

		/// <summary>Removes a lexeme.</summary>
		void RemoveLexeme(Lexeme lexeme);

		/// <summary>Saves the lexicon.</summary>
		void Save();

		/// <summary>The lexeme closest to a word form; null if none.</summary>
		Lexeme FindClosestMatchingLexeme(string wordForm);

		/// <summary>The lexemes matching a word form.</summary>
		IEnumerable<Lexeme> FindMatchingLexemes(string wordForm);

		/// <summary>Whether a lexeme can be shown in the lexicon's application.</summary>
		bool CanOpenInLexicon { get; }

		/// <summary>Shows a lexeme in the lexicon's application.</summary>
		void OpenInLexicon(Lexeme lexeme);

		/// <summary>The languages glosses may be in.</summary>
		IEnumerable<string> ValidLanguages { get; }
	}
}
