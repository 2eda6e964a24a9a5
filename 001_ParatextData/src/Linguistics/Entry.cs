namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// An item of a catalog with the number of its occurrences.
	/// </summary>
	public class Entry
	{
		/// <summary>
		/// Creates the entry of an item at a position of its catalog.
		/// </summary>
		internal Entry(Item item, int seqId)
		{
			Item = item;
			SeqId = seqId;
		}

		/// <summary>
		/// The item.
		/// </summary>
		public Item Item { get; }

		/// <summary>
		/// Number of occurrences (instances) of the item in the corpus.
		/// </summary>
		public int Count { get; internal set; }

		/// <summary>
		/// Position of the entry in its catalog.
		/// </summary>
		public int SeqId { get; }
	}
}
