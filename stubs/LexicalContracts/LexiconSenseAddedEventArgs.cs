// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// Data of the LexiconSenseAdded event.
	/// </summary>
	public interface LexiconSenseAddedEventArgs
	{
		/// <summary>The lexeme the sense was added to.</summary>
		Lexeme Lexeme { get; }

		/// <summary>The added sense.</summary>
		LexiconSense Sense { get; }
	}
}
