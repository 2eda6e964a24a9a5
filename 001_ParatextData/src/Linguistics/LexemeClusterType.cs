namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Kinds of lexeme cluster, from the lexemes it is made of.
	/// </summary>
	public enum LexemeClusterType
	{
		/// <summary>A word parsed into a stem and affixes.</summary>
		WordParse,
		/// <summary>A single whole word.</summary>
		Word,
		/// <summary>A single phrase.</summary>
		Phrase,
		/// <summary>Anything else.</summary>
		Other,
	}
}
