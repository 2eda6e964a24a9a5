namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Scores how likely a target item renders a source item, from how often they occur in the
	/// same verses.
	/// </summary>
	public interface Scorer
	{
		/// <summary>
		/// The score of the juncture (higher is better).
		/// </summary>
		double Score(Juncture juncture);

		/// <summary>
		/// The score of a source and a target item from the number of verses, of verses with the
		/// source, of verses with the target and of verses with both.
		/// </summary>
		double Score(Item srcItem, Item trgtItem, int verseCount, int srcCount, int trgtCount, int matchCount);

		/// <summary>
		/// Whether the juncture is worth scoring.
		/// </summary>
		bool IsViable(Juncture juncture);

		/// <summary>
		/// Whether items occurring in so many verses could score well together at all.
		/// </summary>
		bool IsViable(int srcCount, int trgtCount);
	}
}
