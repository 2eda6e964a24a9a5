namespace Paratext.Data.Linguistics.Morph
{
	/// <summary>
	/// An inflection before the stem.
	/// </summary>
	public class PrefixInfl : Infl
	{
		/// <summary>
		/// Creates the inflection of a prefix (empty for none).
		/// </summary>
		public PrefixInfl(string prefix)
		{
			Prefix = prefix;
		}

		/// <summary>
		/// The prefix; empty for none.
		/// </summary>
		public string Prefix { get; }
	}
}
