namespace Paratext.Data.Linguistics.Morph
{
	/// <summary>
	/// The inflections that together make a word form from a stem.
	/// </summary>
	public class InflSet
	{
		/// <summary>
		/// Creates the set.
		/// </summary>
		public InflSet(params Infl[] infls)
		{
			Infls = infls;
		}

		/// <summary>
		/// The inflections, prefixes before suffixes.
		/// </summary>
		public Infl[] Infls { get; }
	}
}
