using System.Collections.Generic;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Makes the catalog of the words of a corpus: each word (in lower case) is an item, each of
	/// its occurrences an instance.
	/// </summary>
	public class WordItemizer
	{
		/// <summary>
		/// Adds the catalog of the words of the set's corpus to the set.
		/// </summary>
		public void Itemize(CatalogSet catalogSet)
		{
			var catalog = new Catalog(catalogSet.Corpus, typeof(WordItem));
			foreach (Verse verse in catalogSet.Corpus.Verses)
			{
				var instances = new List<Instance>(verse.WordRanges.Length);
				foreach (StringRange range in verse.WordRanges)
				{
					Entry entry = catalog.GenerateEntry(new WordItem(range.Substring(verse.Text).ToLowerInvariant()));
					instances.Add(new Instance(entry, range.Index, range.Length));
				}
				catalog.AddVerseInstances(verse.SeqId, instances);
			}
			catalog.Seal();
			catalogSet.AddCatalog(catalog);
		}
	}
}
