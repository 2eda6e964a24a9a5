// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// A semantic domain of a sense.
	/// </summary>
	public interface LexiconSemanticDomain
	{
		/// <summary>The domain's name.</summary>
		string Name { get; }
	}
}
