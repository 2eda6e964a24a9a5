// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// A relation of a lexeme to another lexeme.
	/// </summary>
	public interface LexicalRelation
	{
		/// <summary>The related lexeme.</summary>
		Lexeme Lexeme { get; }

		/// <summary>The relation's name.</summary>
		string Name { get; }
	}
}
