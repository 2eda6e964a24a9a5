// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// Handles the LexemeAdded event.
	/// </summary>
	public delegate void LexemeAddedEventHandler(object sender, LexemeAddedEventArgs e);
}
