namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// A juncture with its score.
	/// </summary>
	public class ScoredJuncture
	{
		/// <summary>
		/// Creates the scored juncture.
		/// </summary>
		public ScoredJuncture(Juncture juncture, double score)
		{
			Juncture = juncture;
			Score = score;
		}

		/// <summary>
		/// The juncture.
		/// </summary>
		public Juncture Juncture { get; }

		/// <summary>
		/// Its score (higher is better).
		/// </summary>
		public double Score { get; }
	}
}
