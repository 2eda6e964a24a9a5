using System;
using System.Collections.Generic;
using System.Linq;

namespace PtxUtils
{
	/// <summary>
	/// A cache that holds its values weakly, so the garbage collector may take any that nothing
	/// else uses, except the most recently used ones, which it holds strongly. Thread-safe.
	/// </summary>
	public sealed class WeakMRUCache<K, V> where V : class
	{
		private readonly object syncRoot = new object();
		private readonly Dictionary<K, WeakReference<V>> entries = new Dictionary<K, WeakReference<V>>();
		private readonly LinkedList<KeyValuePair<K, V>> recent = new LinkedList<KeyValuePair<K, V>>();
		private readonly int mruCount;

		/// <summary>
		/// A cache that holds the most recently used value strongly.
		/// </summary>
		public WeakMRUCache() : this(1)
		{
		}

		/// <summary>
		/// A cache that holds the mruCount most recently used values strongly (0: none).
		/// </summary>
		public WeakMRUCache(int mruCount)
		{
			this.mruCount = Math.Max(0, mruCount);
		}

		/// <summary>
		/// The value for the key: the cached one if it is still alive, else the one create makes
		/// (which is then cached); with no create, default when none is cached.
		/// </summary>
		public V Get(K key, Func<K, V> create)
		{
			lock (syncRoot)
			{
				if (!entries.TryGetValue(key, out WeakReference<V> weak) || !weak.TryGetTarget(out V value))
				{
					if (create == null)
						return default;
					value = create(key);
					entries[key] = new WeakReference<V>(value);
				}
				Touch(key, value);
				return value;
			}
		}

		/// <summary>
		/// The keys and values still alive.
		/// </summary>
		public IEnumerable<KeyValuePair<K, V>> Entries
		{
			get
			{
				lock (syncRoot)
				{
					var alive = new List<KeyValuePair<K, V>>();
					foreach (var entry in entries)
					{
						if (entry.Value.TryGetTarget(out V value))
							alive.Add(new KeyValuePair<K, V>(entry.Key, value));
					}
					return alive;
				}
			}
		}

		/// <summary>
		/// Forgets the key and its value.
		/// </summary>
		public void RemoveKey(K key)
		{
			lock (syncRoot)
			{
				entries.Remove(key);
				var comparer = EqualityComparer<K>.Default;
				for (var node = recent.First; node != null; )
				{
					var next = node.Next;
					if (comparer.Equals(node.Value.Key, key))
						recent.Remove(node);
					node = next;
				}
			}
		}

		/// <summary>
		/// Forgets all keys and values.
		/// </summary>
		public void Clear()
		{
			lock (syncRoot)
			{
				entries.Clear();
				recent.Clear();
			}
		}

		private void Touch(K key, V value)
		{
			if (mruCount == 0)
				return;
			var comparer = EqualityComparer<K>.Default;
			for (var node = recent.First; node != null; node = node.Next)
			{
				if (comparer.Equals(node.Value.Key, key))
				{
					recent.Remove(node);
					break;
				}
			}
			recent.AddFirst(new KeyValuePair<K, V>(key, value));
			while (recent.Count > mruCount)
				recent.RemoveLast();
			// Dead entries are swept now and then so the dictionary doesn't grow without bound.
			if (entries.Count > 64 && entries.Count % 64 == 0)
			{
				foreach (K dead in entries.Where(e => !e.Value.TryGetTarget(out _)).Select(e => e.Key).ToList())
					entries.Remove(dead);
			}
		}
	}
}
