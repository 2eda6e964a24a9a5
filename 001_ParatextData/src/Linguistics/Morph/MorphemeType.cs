namespace Paratext.Data.Linguistics.Morph
{
	/// <summary>
	/// The kind of a morpheme of a word form.
	/// </summary>
	public enum MorphemeType
	{
		/// <summary>The stem.</summary>
		Stem,
		/// <summary>An affix before the stem.</summary>
		Prefix,
		/// <summary>An affix after the stem.</summary>
		Suffix
	}
}
