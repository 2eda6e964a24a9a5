namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// How a lexeme is related to another.
	/// </summary>
	public enum RelatedLexemeType
	{
		/// <summary>A relation the lexicon itself holds.</summary>
		Lexical,
		/// <summary>The lexemes share a gloss.</summary>
		Gloss,
		/// <summary>The lexemes share a semantic domain.</summary>
		SemanticDomain,
	}
}
