// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// Kinds of lexeme.
	/// </summary>
	public enum LexemeType
	{
		/// <summary>A word.</summary>
		Word,
		/// <summary>A stem.</summary>
		Stem,
		/// <summary>A prefix.</summary>
		Prefix,
		/// <summary>A suffix.</summary>
		Suffix,
		/// <summary>An infix.</summary>
		Infix,
		/// <summary>A phrase.</summary>
		Phrase,
		/// <summary>A lemma.</summary>
		Lemma,
		/// <summary>A grapheme.</summary>
		Grapheme,
	}
}
