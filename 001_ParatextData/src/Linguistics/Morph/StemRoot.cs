namespace Paratext.Data.Linguistics.Morph
{
	/// <summary>
	/// The root of a group of word forms: the stem they share.
	/// </summary>
	public class StemRoot
	{
		/// <summary>
		/// Creates the root of a stem.
		/// </summary>
		public StemRoot(string stem)
		{
			Stem = stem;
		}

		/// <summary>
		/// The stem.
		/// </summary>
		public string Stem { get; }
	}
}
