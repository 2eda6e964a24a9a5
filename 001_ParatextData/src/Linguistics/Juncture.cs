namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// A source item and a target item with the counts that tell how well they go together: the
	/// number of verses, of verses with the source item, of verses with the target item and of
	/// verses with both.
	/// </summary>
	public class Juncture
	{
		/// <summary>
		/// Creates the juncture.
		/// </summary>
		public Juncture(Catalog srcCatalog, Catalog trgtCatalog, Item srcItem, Item trgtItem, int verseCount,
			int srcCount, int trgtCount, int matchCount)
		{
			SrcCatalog = srcCatalog;
			TrgtCatalog = trgtCatalog;
			SrcItem = srcItem;
			TrgtItem = trgtItem;
			VerseCount = verseCount;
			SrcCount = srcCount;
			TrgtCount = trgtCount;
			MatchCount = matchCount;
		}

		/// <summary>
		/// Catalog of the source item (null when the source is a set of verses).
		/// </summary>
		public Catalog SrcCatalog { get; }

		/// <summary>
		/// Catalog of the target item.
		/// </summary>
		public Catalog TrgtCatalog { get; }

		/// <summary>
		/// The source item (null when the source is a set of verses).
		/// </summary>
		public Item SrcItem { get; }

		/// <summary>
		/// The target item.
		/// </summary>
		public Item TrgtItem { get; }

		/// <summary>
		/// Number of verses of the corpus.
		/// </summary>
		public int VerseCount { get; }

		/// <summary>
		/// Number of verses with the source item.
		/// </summary>
		public int SrcCount { get; }

		/// <summary>
		/// Number of verses with the target item.
		/// </summary>
		public int TrgtCount { get; }

		/// <summary>
		/// Number of verses with both.
		/// </summary>
		public int MatchCount { get; }
	}
}
