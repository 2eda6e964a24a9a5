using System.Collections.Generic;
using System.Linq;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Scores the target items of a source item's junctures as the rendering of the source item:
	/// in each verse of the source item, the chance that each candidate there is its rendering is
	/// the candidate's weight over the weights of all candidates of that verse (Bayes' rule), and
	/// a candidate's score is its average chance over those verses. The weights start as the
	/// share of the candidate's verses that hold the source item.
	/// </summary>
	public class BayesianEngine
	{
		private const int maxRounds = 10;
		private readonly CatalogSet srcCatalogSet;
		private readonly CatalogSet trgtCatalogSet;

		/// <summary>
		/// Creates the engine for catalogs of a source and a target over the same verses.
		/// </summary>
		public BayesianEngine(CatalogSet srcCatalogSet, CatalogSet trgtCatalogSet)
		{
			this.srcCatalogSet = srcCatalogSet;
			this.trgtCatalogSet = trgtCatalogSet;
		}

		/// <summary>
		/// The junctures with their scores. With <paramref name="iterate"/> the scores are fed back
		/// as weights until they settle (at most ten rounds); otherwise one round is made.
		/// </summary>
		public List<ScoredJuncture> ScoreBayes(Item srcItem, List<Juncture> junctures, bool iterate)
		{
			int[] verses = srcCatalogSet[srcItem.GetType()].Reverse.LookupItemVerseSeqIds(srcItem);
			var weights = new Dictionary<Item, double>();
			foreach (Juncture juncture in junctures)
				weights[juncture.TrgtItem] = juncture.TrgtCount == 0 ? 0 : (double)juncture.MatchCount / juncture.TrgtCount;

			for (int round = 0; round < (iterate ? maxRounds : 1); round++)
			{
				var shares = weights.Keys.ToDictionary(item => item, item => 0.0);
				foreach (int verse in verses)
				{
					var candidates = new HashSet<Item>();
					foreach (Catalog trgtCatalog in trgtCatalogSet.Catalogs)
					{
						foreach (Instance instance in trgtCatalog.GetVerseInstances(verse))
						{
							if (weights.ContainsKey(instance.Entry.Item))
								candidates.Add(instance.Entry.Item);
						}
					}
					double total = candidates.Sum(c => weights[c]);
					if (total <= 0)
						continue;
					foreach (Item candidate in candidates)
						shares[candidate] += weights[candidate] / total;
				}
				double change = 0;
				foreach (KeyValuePair<Item, double> share in shares)
				{
					double weight = verses.Length == 0 ? 0 : share.Value / verses.Length;
					change += System.Math.Abs(weight - weights[share.Key]);
					weights[share.Key] = weight;
				}
				if (change < 1e-6)
					break;
			}
			return junctures.Select(j => new ScoredJuncture(j, weights[j.TrgtItem])).ToList();
		}
	}
}
