// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// Data of the LexiconGlossAdded event.
	/// </summary>
	public interface LexiconGlossAddedEventArgs
	{
		/// <summary>The lexeme of the sense.</summary>
		Lexeme Lexeme { get; }

		/// <summary>The sense the gloss was added to.</summary>
		LexiconSense Sense { get; }

		/// <summary>The added gloss.</summary>
		LanguageText Gloss { get; }
	}
}
