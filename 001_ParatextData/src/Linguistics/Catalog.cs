using System;
using System.Collections.Generic;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// The items of one kind found in the verses of a corpus: an entry per distinct item and,
	/// per verse, the occurrences (instances) of entries. Once sealed it also knows, per entry,
	/// the verses where the item occurs (<see cref="Reverse"/>).
	/// </summary>
	public class Catalog
	{
		private static readonly Instance[] noInstances = new Instance[0];
		private readonly List<Entry> entries = new List<Entry>();
		private readonly Dictionary<Item, Entry> entryMap = new Dictionary<Item, Entry>();
		private readonly List<Instance>[] verseInstances;

		/// <summary>
		/// Creates an empty catalog of items of the given type over the verses of a corpus.
		/// </summary>
		public Catalog(Corpus corpus, Type itemType) : this(corpus, itemType, null)
		{
		}

		/// <summary>
		/// Creates an empty catalog whose instances are derived from those of an origin catalog.
		/// </summary>
		internal Catalog(Corpus corpus, Type itemType, Catalog origin)
		{
			Corpus = corpus;
			ItemType = itemType;
			Origin = origin;
			verseInstances = new List<Instance>[corpus.Verses.Count];
		}

		/// <summary>
		/// The corpus whose verses are catalogued.
		/// </summary>
		public Corpus Corpus { get; }

		/// <summary>
		/// The type of the items.
		/// </summary>
		internal Type ItemType { get; }

		/// <summary>
		/// The catalog whose instances this one's are derived from; null for a catalog made
		/// directly from the text.
		/// </summary>
		public Catalog Origin { get; }

		/// <summary>
		/// The entries, by sequence id.
		/// </summary>
		public IReadOnlyList<Entry> Entries => entries;

		/// <summary>
		/// The verses of each entry; set by <see cref="Seal"/>.
		/// </summary>
		public ReverseCatalog Reverse { get; private set; }

		/// <summary>
		/// The entry of the item, made if the catalog has none yet.
		/// </summary>
		public Entry GenerateEntry(Item item)
		{
			if (!entryMap.TryGetValue(item, out Entry entry))
			{
				entry = new Entry(item, entries.Count);
				entries.Add(entry);
				entryMap[item] = entry;
			}
			return entry;
		}

		/// <summary>
		/// The entry of the item; null when the item is not in the catalog.
		/// </summary>
		public Entry GetEntryByItem(Item item)
		{
			entryMap.TryGetValue(item, out Entry entry);
			return entry;
		}

		/// <summary>
		/// Adds occurrences to a verse (by sequence id) and counts them in their entries. A verse
		/// not in the corpus (-1) gets none.
		/// </summary>
		public void AddVerseInstances(int verse, List<Instance> instances)
		{
			if (verse < 0)
				return;
			if (verseInstances[verse] == null)
				verseInstances[verse] = new List<Instance>(instances.Count);
			verseInstances[verse].AddRange(instances);
			foreach (Instance instance in instances)
				instance.Entry.Count++;
		}

		/// <summary>
		/// The occurrences in a verse (by sequence id), in the order they were added; none for a
		/// verse not in the corpus (-1).
		/// </summary>
		public IReadOnlyList<Instance> GetVerseInstances(int verse)
		{
			return verse < 0 ? noInstances : (IReadOnlyList<Instance>)verseInstances[verse] ?? noInstances;
		}

		/// <summary>
		/// The occurrences in a verse of the corpus, in the order they were added.
		/// </summary>
		public IReadOnlyList<Instance> GetVerseInstances(Verse verse)
		{
			return GetVerseInstances(verse.SeqId);
		}

		/// <summary>
		/// Ends the adding of occurrences and indexes the verses of each entry.
		/// </summary>
		public void Seal()
		{
			Reverse = new ReverseCatalog(this);
		}
	}
}
