// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// Handles the LexiconSenseAdded event.
	/// </summary>
	public delegate void LexiconSenseAddedEventHandler(object sender, LexiconSenseAddedEventArgs e);
}
