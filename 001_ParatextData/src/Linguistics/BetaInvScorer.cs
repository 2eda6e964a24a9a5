using System;
using System.Collections.Generic;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Scores a source and a target item by how surely they occur together. For each side the
	/// share of its verses that hold both is estimated by a cautious lower bound: the 5% point of
	/// the inverse beta distribution of that share (so 3 verses out of 3 count less than 30 out of
	/// 30). The score is the geometric mean of the two bounds, lowered for phrases.
	/// </summary>
	public class BetaInvScorer : Scorer
	{
		private const double confidence = 0.05;
		private const double minViableScore = 0.05;
		private readonly Dictionary<(int, int), double> bounds = new Dictionary<(int, int), double>();

		/// <summary>
		/// Factor applied to the score of a phrase, so that a single word is preferred where it does
		/// as well (1 = no penalty).
		/// </summary>
		public double PhrasePenalty { get; set; } = 1.0;

		/// <summary>
		/// The score of the juncture.
		/// </summary>
		public double Score(Juncture juncture)
		{
			return Score(juncture.SrcItem, juncture.TrgtItem, juncture.VerseCount, juncture.SrcCount, juncture.TrgtCount,
				juncture.MatchCount);
		}

		/// <summary>
		/// The score (0 to 1) of a source and a target item from their verse counts.
		/// </summary>
		public double Score(Item srcItem, Item trgtItem, int verseCount, int srcCount, int trgtCount, int matchCount)
		{
			double score = Math.Sqrt(LowerBound(matchCount, srcCount) * LowerBound(matchCount, trgtCount));
			if (srcItem is PhraseItem || trgtItem is PhraseItem)
				score *= PhrasePenalty;
			return score;
		}

		/// <summary>
		/// Viable when the items share a verse and could score enough together.
		/// </summary>
		public bool IsViable(Juncture juncture)
		{
			return juncture.MatchCount > 0 && IsViable(juncture.SrcCount, juncture.TrgtCount);
		}

		/// <summary>
		/// Viable when items in so many verses would score enough if they met as often as they can.
		/// </summary>
		public bool IsViable(int srcCount, int trgtCount)
		{
			int most = Math.Min(srcCount, trgtCount);
			return Math.Sqrt(LowerBound(most, srcCount) * LowerBound(most, trgtCount)) >= minViableScore;
		}

		/// <summary>
		/// The 5% point of the share of n verses of which k hold both items: x such that the
		/// regularized incomplete beta I_x(k + 1, n - k + 1) is 0.05.
		/// </summary>
		private double LowerBound(int k, int n)
		{
			lock (bounds)
			{
				if (bounds.TryGetValue((k, n), out double bound))
					return bound;
				double low = 0, high = 1;
				for (int i = 0; i < 40; i++)
				{
					double mid = (low + high) / 2;
					if (IncompleteBeta(mid, k + 1, n - k + 1) < confidence)
						low = mid;
					else
						high = mid;
				}
				bound = (low + high) / 2;
				bounds[(k, n)] = bound;
				return bound;
			}
		}

		/// <summary>
		/// I_x(a, b) for whole a and b: the chance of at least a successes in a + b - 1 trials of
		/// chance x.
		/// </summary>
		private static double IncompleteBeta(double x, int a, int b)
		{
			int trials = a + b - 1;
			double logX = Math.Log(x);
			double logY = Math.Log(1 - x);
			// Sum of the terms below a; each binomial coefficient is built from the previous one.
			double logCoefficient = 0;
			double below = 0;
			for (int j = 0; j < a; j++)
			{
				if (j > 0)
					logCoefficient += Math.Log(trials - j + 1) - Math.Log(j);
				below += Math.Exp(logCoefficient + j * logX + (trials - j) * logY);
			}
			return Math.Max(0, 1 - below);
		}
	}
}
