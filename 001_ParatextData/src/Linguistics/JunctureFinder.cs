using System.Collections.Generic;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Finds the target items that occur in the verses of a source item, with the counts that say
	/// how well they go together, keeping those the scorer finds viable.
	/// </summary>
	public class JunctureFinder
	{
		private readonly CatalogSet srcCatalogSet;
		private readonly CatalogSet trgtCatalogSet;
		private readonly Scorer scorer;

		/// <summary>
		/// Creates the finder for catalogs of a source and a target over the same verses.
		/// </summary>
		public JunctureFinder(CatalogSet srcCatalogSet, CatalogSet trgtCatalogSet, Scorer scorer)
		{
			this.srcCatalogSet = srcCatalogSet;
			this.trgtCatalogSet = trgtCatalogSet;
			this.scorer = scorer;
		}

		/// <summary>
		/// The viable junctures of a source item with the target items of its verses.
		/// </summary>
		public List<Juncture> FindJunctures(Item srcItem)
		{
			Catalog srcCatalog = srcCatalogSet[srcItem.GetType()];
			return FindJunctures(srcItem, srcCatalog, srcCatalog.Reverse.LookupItemVerseSeqIds(srcItem));
		}

		/// <summary>
		/// The viable junctures of a source (an item of a catalog, or none) occurring in the given
		/// verses (sequence ids) with the target items of those verses.
		/// </summary>
		public List<Juncture> FindJunctures(Item srcItem, Catalog srcCatalog, int[] srcVerses)
		{
			var junctures = new List<Juncture>();
			int verseCount = trgtCatalogSet.Corpus.Verses.Count;
			foreach (Catalog trgtCatalog in trgtCatalogSet.Catalogs)
			{
				// Number of source verses each target entry occurs in.
				var matches = new Dictionary<Entry, int>();
				foreach (int verse in srcVerses)
				{
					var seen = new HashSet<Entry>();
					foreach (Instance instance in trgtCatalog.GetVerseInstances(verse))
					{
						if (seen.Add(instance.Entry))
							matches[instance.Entry] = matches.TryGetValue(instance.Entry, out int count) ? count + 1 : 1;
					}
				}
				foreach (KeyValuePair<Entry, int> match in matches)
				{
					int trgtCount = trgtCatalog.Reverse.LookupItemVerseSeqIds(match.Key).Length;
					var juncture = new Juncture(srcCatalog, trgtCatalog, srcItem, match.Key.Item, verseCount,
						srcVerses.Length, trgtCount, match.Value);
					if (scorer.IsViable(juncture))
						junctures.Add(juncture);
				}
			}
			return junctures;
		}
	}
}
