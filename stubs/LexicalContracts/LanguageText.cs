// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// A text in a language.
	/// </summary>
	public interface LanguageText
	{
		/// <summary>The language identifier.</summary>
		string Language { get; }

		/// <summary>The text.</summary>
		string Text { get; }
	}
}
