namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Where a language adds affixes to its stems.
	/// </summary>
	public enum MorphTypes
	{
		/// <summary>No affixes found.</summary>
		None,
		/// <summary>Before the stem.</summary>
		Prefix,
		/// <summary>After the stem.</summary>
		Suffix,
		/// <summary>Before and after the stem.</summary>
		Affix
	}
}
