using System;
using System.Collections.Generic;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// The catalogs of a corpus, one per kind of item (words, phrases, groups of word forms).
	/// </summary>
	public class CatalogSet
	{
		private readonly List<Catalog> catalogs = new List<Catalog>();

		/// <summary>
		/// Creates an empty set over a corpus.
		/// </summary>
		public CatalogSet(Corpus corpus)
		{
			Corpus = corpus;
		}

		/// <summary>
		/// The corpus of the catalogs.
		/// </summary>
		public Corpus Corpus { get; }

		/// <summary>
		/// The catalogs, in the order they were added.
		/// </summary>
		public IEnumerable<Catalog> Catalogs => catalogs;

		/// <summary>
		/// The catalog of items of the given type; null when there is none.
		/// </summary>
		public Catalog this[Type itemType] => catalogs.Find(c => c.ItemType == itemType);

		/// <summary>
		/// Adds a catalog (of the same corpus).
		/// </summary>
		public void AddCatalog(Catalog catalog)
		{
			catalogs.Add(catalog);
		}
	}
}
