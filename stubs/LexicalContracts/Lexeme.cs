// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// An entry of a lexicon.
	/// </summary>
	public interface Lexeme
	{
		/// <summary>The lexeme's identifier.</summary>
		string Id { get; }

		/// <summary>The kind of lexeme.</summary>
		LexemeType Type { get; }

		/// <summary>The lexical form.</summary>
		string LexicalForm { get; }

		/// <summary>The form as displayed.</summary>
		string DisplayString { get; }

		/// <summary>The citation form; null if none.</summary>
		string CitationForm { get; }

		/// <summary>The homograph number; 0 if there are no homographs.</summary>
		int HomographNumber { get; }

		/// <summary>The lexeme's senses.</summary>
		IEnumerable<LexiconSense> Senses { get; }

		/// <summary>Adds a sense.</summary>
		LexiconSense AddSense();

		/// <summary>Removes a sense.</summary>
		void RemoveSense(LexiconSense sense);

		/// <summary>Relations to other lexemes.</summary>
		IEnumerable<LexicalRelation> LexicalRelations { get; }

		/// <summary>Other forms of the lexeme.</summary>
		IEnumerable<string> AlternateForms { get; }
	}
}
