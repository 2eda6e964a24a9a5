/*
 * Picks, for each requested verse, the target word that best glosses the verse as a whole. The
 * verses become a source catalog holding one instance of a single placeholder item per verse,
 * JunctureFinder pairs that item with target items, and GlossItem scores the pairs with the Scorer
 * or the Bayesian engine. Each verse then gets its highest-scoring target instance, which is
 * swapped for a matching derived instance when one exists.
 */
using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data.Linguistics
{
	public sealed class VerseResult
	{
		public readonly Verse Verse;
		public readonly double Score;
		/// <summary>
		/// Not readonly because GlossItem replaces it with a derived instance after choosing it.
		/// </summary>
		public Instance Instance;

		public VerseResult(Verse verse, Instance instance, double score)
		{
			Verse = verse;
			Instance = instance;
			Score = score;
		}
	}

	public class GlossingEngine
	{
		private readonly CatalogSet trgtCatalogSet;
		private readonly Scorer scorer;

		public enum Algorithms
		{
			Simple,
			Bayes
		};
		/// <summary>
		/// Defaults to Simple, the first enum value.
		/// </summary>
		public Algorithms Algorithm;

		private sealed class GlossWordsItem : Item
		{
			/// <summary>
			/// Sole instance; it stands for all words of a verse, and its type selects the catalog
			/// built in CreateVersesCatalogSet.
			/// </summary>
			public static readonly GlossWordsItem Item = new GlossWordsItem();

			private GlossWordsItem()
			{
			}

            public override string ToString()
			{
				return "Gloss Words";
			}
		}

		public GlossingEngine(CatalogSet trgtCatalogSet, Scorer scorer)
		{
			this.trgtCatalogSet = trgtCatalogSet;
			this.scorer = scorer;
		}

		public List<VerseResult> GlossVerses(List<VerseRef> verseRefs)
		{
			List<object> verses = VerseRefsToVerseCollection(verseRefs);
			return GlossVerses(verses);
		}

		public static List<object> VerseRefsToVerseCollection(List<VerseRef> verseRefs)
		{
			var verseMap = new Dictionary<object, object>(verseRefs.Count);
			foreach (VerseRef vRef in verseRefs)
			{
				// Cloned so changing versification leaves the caller's reference alone; keying by
				// the English-versification string drops references that map to the same verse.
				VerseRef clonedVRef = vRef.Clone();
				if (clonedVRef.Versification != ScrVers.English)
					clonedVRef.ChangeVersification(ScrVers.English);
				verseMap[clonedVRef.ToString()] = string.Empty;
			}

			return verseMap.Keys.ToList();
		}

		public static CatalogSet CreateVersesCatalogSet(CatalogSet trgtCatalogSet, IEnumerable<object> verseRefs)
		{
			var catalog = new Catalog(trgtCatalogSet.Corpus, typeof(GlossWordsItem));
			Entry entry = catalog.GenerateEntry(GlossWordsItem.Item);
			foreach (object verseObj in verseRefs)
			{
				var instances = new List<Instance>(1);
				// Each verse gets exactly one instance of the placeholder entry.
				instances.Add(new Instance(entry, 0, 0));
				int verse = trgtCatalogSet.Corpus.LookupVerseSeqId(verseObj);
				catalog.AddVerseInstances(verse, instances);
			}
			catalog.Seal();
			var catalogSet = new CatalogSet(catalog.Corpus);
			catalogSet.AddCatalog(catalog);
			return catalogSet;
		}

		public List<VerseResult> GlossVerses(IEnumerable<object> verseRefs)
		{
			CatalogSet srcCatalogSet = CreateVersesCatalogSet(trgtCatalogSet, verseRefs);
			var juncFinder = new JunctureFinder(srcCatalogSet, trgtCatalogSet, scorer);
			List<Juncture> junctures = juncFinder.FindJunctures(GlossWordsItem.Item);
			return GlossItem(srcCatalogSet, GlossWordsItem.Item, junctures);
		}

		private List<VerseResult> GlossItem(CatalogSet srcCatalogSet, Item srcItem, List<Juncture> junctures)
		{
			Catalog catalog = srcCatalogSet[srcItem.GetType()];
			var scoredJuncMap = new Dictionary<Item, ScoredJuncture>(junctures.Count);
			switch (Algorithm)
			{
				case Algorithms.Simple:
					foreach (Juncture juncture in junctures)
						scoredJuncMap.Add(juncture.TrgtItem, new ScoredJuncture(juncture, scorer.Score(juncture)));
					break;
				case Algorithms.Bayes:
					var engine = new BayesianEngine(srcCatalogSet, trgtCatalogSet);
					foreach (ScoredJuncture scoredJunc in engine.ScoreBayes(srcItem, junctures, false))
						scoredJuncMap.Add(scoredJunc.Juncture.TrgtItem, scoredJunc);
					break;
			}

			var glosses = new List<VerseResult>();
			foreach (int verse in catalog.Reverse.LookupItemVerseSeqIds(srcItem))
			{
				double score = 0.0;
				Instance trgtInstance = null;
				foreach (Catalog trgtCatalog in trgtCatalogSet.Catalogs)
				{
					foreach (Instance trgtInstance2 in trgtCatalog.GetVerseInstances(verse))
					{
						ScoredJuncture scoredJuncture;
						if (scoredJuncMap.TryGetValue(trgtInstance2.Entry.Item, out scoredJuncture))
						{
							// Keeps the highest score, the earlier instance on ties; a verse with
							// no scored target instance gets a null Instance and score 0.
							if (trgtInstance == null)
							{
								score = scoredJuncture.Score;
								trgtInstance = trgtInstance2;
							}
							else 
							{
								if (scoredJuncture.Score > score)
								{
									score = scoredJuncture.Score;
									trgtInstance = trgtInstance2;
								}
							}
						}
					}
				}
				glosses.Add(new VerseResult(trgtCatalogSet.Corpus.Verses[verse], trgtInstance, score));
			}

			// Only target items that were chosen somewhere as derived instances allow the swap
			// below.
			var targetItemsAffectedByDerivedInstances = new HashSet<Item>();
			foreach (VerseResult verseResult in glosses)
			{
				if (!(verseResult.Instance is DerivedInstance))
					continue;
				targetItemsAffectedByDerivedInstances.Add(verseResult.Instance.Entry.Item);
			}
			foreach (VerseResult verseResult in glosses)
			{
				foreach (Catalog catalog2 in trgtCatalogSet.Catalogs)
				{
					// Only catalogs with an Origin are searched for derived instances.
					if (catalog2.Origin == null)
						continue;
					foreach (Instance instance in catalog2.GetVerseInstances(verseResult.Verse))
					{
						var derivedInstance = instance as DerivedInstance;
						// A derived instance whose origin is the chosen instance replaces it; if
						// several match, the last one found wins.
						if (derivedInstance != null && derivedInstance.OriginInstance == verseResult.Instance && targetItemsAffectedByDerivedInstances.Contains(instance.Entry.Item))
							verseResult.Instance = instance;
					}
				}
			}
			return glosses;
		}
	}
}
