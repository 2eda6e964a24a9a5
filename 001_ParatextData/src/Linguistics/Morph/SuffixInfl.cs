namespace Paratext.Data.Linguistics.Morph
{
	/// <summary>
	/// An inflection after the stem.
	/// </summary>
	public class SuffixInfl : Infl
	{
		/// <summary>
		/// Creates the inflection of a suffix (empty for none).
		/// </summary>
		public SuffixInfl(string suffix)
		{
			Suffix = suffix;
		}

		/// <summary>
		/// The suffix; empty for none.
		/// </summary>
		public string Suffix { get; }
	}
}
