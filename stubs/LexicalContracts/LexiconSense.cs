// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// A meaning of a lexeme.
	/// </summary>
	public interface LexiconSense
	{
		/// <summary>The sense's identifier.</summary>
		string Id { get; }

		/// <summary>The sense's number in its lexeme.</summary>
		string SenseNumber { get; }

		/// <summary>The grammatical category; null if none.</summary>
		string Category { get; }

		/// <summary>The definitions.</summary>
		IEnumerable<LanguageText> Definitions { get; }

		/// <summary>The glosses.</summary>
		IEnumerable<LanguageText> Glosses { get; }

		/// <summary>Adds a gloss in a language.</summary>
		LanguageText AddGloss(string language, string text);

		/// <summary>Removes the glosses in a language.</summary>
		void RemoveGloss(string language);

		/// <summary>The semantic domains.</summary>
		IEnumerable<LexiconSemanticDomain> SemanticDomains { get; }
	}
}
