// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// Data of the LexemeAdded event.
	/// </summary>
	public interface LexemeAddedEventArgs
	{
		/// <summary>The added lexeme.</summary>
		Lexeme Lexeme { get; }
	}
}
