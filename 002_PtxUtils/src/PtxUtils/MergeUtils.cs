using System;
using System.Collections.Generic;
using System.Linq;

namespace PtxUtils
{
	/// <summary>
	/// Three-way merge of lists whose items have keys: the changes each side made to the parent
	/// list are combined.
	/// </summary>
	public static class MergeUtils
	{
		/// <summary>
		/// How the order of the merged list is decided.
		/// </summary>
		public enum MergeOrderRules
		{
			/// <summary>My order; items only in theirs go at the end, in their order. Never a
			/// conflict.</summary>
			Rule0MergeElementsWithoutRegardToOrder,
			/// <summary>The order of the side that changed it (mine if neither did); when both
			/// changed it differently, an order conflict.</summary>
			Rule1StrictOrder,
			/// <summary>My order; items only in theirs go after the item they follow in theirs.
			/// Never a conflict.</summary>
			Rule2PreferMyOrder,
			/// <summary>As Rule1StrictOrder; new items keep their place next to the item they
			/// follow on their side, mine before theirs where both added at one place.</summary>
			BothPreservePosition,
			/// <summary>As BothPreservePosition, and where both sides added items at one place,
			/// theirs (the newer ones) go first.</summary>
			NewThenOld,
			/// <summary>As BothPreservePosition: where both sides added items at one place, mine
			/// go first, then theirs.</summary>
			OldThenNew
		}

		/// <summary>
		/// Merges mine and theirs, both changed from parent. Items are matched by key. For a key:
		/// <list type="bullet">
		/// <item>on both sides and equal (Equals), or changed on one side only: that item;</item>
		/// <item>changed on both sides, or changed on one and deleted on the other: resolve(mine,
		/// theirs, parent) decides, with default(T) for a side that lacks the item (a default
		/// result drops the key);</item>
		/// <item>added on one side: kept; deleted on one side and unchanged on the other: dropped
		/// when allowDeletes, else kept.</item>
		/// </list>
		/// A list holding a key twice throws MergeDuplicateKeyException. The order follows
		/// orderRule; an order conflict calls onOrderConflict(mine, theirs) with the first items
		/// in conflicting order and keeps my order, or, when onOrderConflict is null, throws
		/// MergeOrderConflictException. With a comparer, the result is then sorted by key with it
		/// (stably).
		/// </summary>
		/// <param name="mine">My list.</param>
		/// <param name="theirs">Their list.</param>
		/// <param name="parent">The list both started from (null: empty).</param>
		/// <param name="key">Key of an item.</param>
		/// <param name="resolve">Decides a conflict: (mine, theirs, parent) gives the merged item.</param>
		/// <param name="comparer">Sorts the result by key when not null.</param>
		/// <param name="allowDeletes">Whether a deletion on one side is kept.</param>
		/// <param name="orderRule">How the order is decided.</param>
		/// <param name="onOrderConflict">Called on an order conflict instead of throwing.</param>
		/// <param name="alwaysResolve">Call resolve for every key on both sides, even when
		/// nothing conflicts.</param>
		public static List<T> MergeLists<T, K>(this List<T> mine, List<T> theirs, List<T> parent, Func<T, K> key,
			Func<T, T, T, T> resolve, IComparer<K> comparer = null, bool allowDeletes = true,
			MergeOrderRules orderRule = MergeOrderRules.BothPreservePosition, Action<T, T> onOrderConflict = null,
			bool alwaysResolve = false)
		{
			mine = mine ?? new List<T>();
			theirs = theirs ?? new List<T>();
			parent = parent ?? new List<T>();
			Dictionary<K, T> mineByKey = ByKey(mine, key);
			Dictionary<K, T> theirsByKey = ByKey(theirs, key);
			Dictionary<K, T> parentByKey = ByKey(parent, key);
			var equality = EqualityComparer<T>.Default;

			// Decide the item of each key.
			var merged = new Dictionary<K, T>();
			foreach (K k in mine.Select(key).Concat(theirs.Select(key)).Distinct())
			{
				bool inMine = mineByKey.TryGetValue(k, out T m);
				bool inTheirs = theirsByKey.TryGetValue(k, out T t);
				bool inParent = parentByKey.TryGetValue(k, out T p);
				T result;
				if (inMine && inTheirs)
				{
					if (alwaysResolve)
						result = resolve(m, t, p);
					else if (equality.Equals(m, t))
						result = m;
					else if (inParent && equality.Equals(m, p))
						result = t;
					else if (inParent && equality.Equals(t, p))
						result = m;
					else
						result = resolve(m, t, p);
				}
				else if (inMine)
				{
					if (!inParent || !allowDeletes)
						result = m;
					else if (equality.Equals(m, p))
						continue;
					else
						result = resolve(m, default(T), p);
				}
				else
				{
					if (!inParent || !allowDeletes)
						result = t;
					else if (equality.Equals(t, p))
						continue;
					else
						result = resolve(default(T), t, p);
				}
				if (result != null)
					merged[k] = result;
			}

			List<K> order = Order(mine.Select(key).ToList(), theirs.Select(key).ToList(), parent.Select(key).ToList(),
				merged, orderRule, mineByKey, theirsByKey, onOrderConflict);
			List<T> list = order.Select(k => merged[k]).ToList();
			if (comparer != null)
				list = list.OrderBy(key, comparer).ToList();
			return list;
		}

		private static Dictionary<K, T> ByKey<T, K>(List<T> list, Func<T, K> key)
		{
			var byKey = new Dictionary<K, T>();
			foreach (T item in list)
			{
				if (!byKey.TryAdd(key(item), item))
					throw new MergeDuplicateKeyException(item);
			}
			return byKey;
		}

		private static List<K> Order<T, K>(List<K> mine, List<K> theirs, List<K> parent, Dictionary<K, T> merged,
			MergeOrderRules rule, Dictionary<K, T> mineByKey, Dictionary<K, T> theirsByKey, Action<T, T> onOrderConflict)
		{
			var inTheirs = new HashSet<K>(theirs);
			var inMine = new HashSet<K>(mine);
			var common = new HashSet<K>(mine.Where(k => inTheirs.Contains(k) && merged.ContainsKey(k)));

			// The order of the keys both sides have.
			List<K> mineCommon = mine.Where(common.Contains).ToList();
			List<K> theirsCommon = theirs.Where(common.Contains).ToList();
			List<K> baseOrder = mineCommon;
			if (rule != MergeOrderRules.Rule0MergeElementsWithoutRegardToOrder && rule != MergeOrderRules.Rule2PreferMyOrder &&
				!mineCommon.SequenceEqual(theirsCommon))
			{
				List<K> parentCommon = parent.Where(common.Contains).ToList();
				bool mineKept = parentCommon.Count == mineCommon.Count && mineCommon.SequenceEqual(parentCommon);
				bool theirsKept = parentCommon.Count == theirsCommon.Count && theirsCommon.SequenceEqual(parentCommon);
				if (mineKept)
					baseOrder = theirsCommon;
				else if (!theirsKept)
				{
					int first = Enumerable.Range(0, mineCommon.Count).First(i => !mineCommon[i].Equals(theirsCommon[i]));
					if (onOrderConflict == null)
						throw new MergeOrderConflictException();
					onOrderConflict(mineByKey[mineCommon[first]], theirsByKey[theirsCommon[first]]);
				}
			}

			// Items of one side only go after the nearest item before them on their side that
			// both sides have (a default key stands for the start).
			var mineAfter = Groups(mine, k => !inTheirs.Contains(k) && merged.ContainsKey(k), common);
			var theirsAfter = Groups(theirs, k => !inMine.Contains(k) && merged.ContainsKey(k), common);
			var result = new List<K>();
			Action<int> addGroups = index =>
			{
				mineAfter.TryGetValue(index, out List<K> ours);
				theirsAfter.TryGetValue(index, out List<K> other);
				if (rule == MergeOrderRules.Rule0MergeElementsWithoutRegardToOrder)
					other = null;
				List<K> firstGroup = rule == MergeOrderRules.NewThenOld ? other : ours;
				List<K> secondGroup = rule == MergeOrderRules.NewThenOld ? ours : other;
				if (firstGroup != null)
					result.AddRange(firstGroup);
				if (secondGroup != null)
					result.AddRange(secondGroup);
			};
			var anchorIndex = new Dictionary<K, int>();
			for (int i = 0; i < baseOrder.Count; i++)
				anchorIndex[baseOrder[i]] = i;
			// Groups are keyed by the anchor's index in baseOrder, -1 for the start.
			mineAfter = Reindex(mineAfter, mine, common, anchorIndex);
			theirsAfter = Reindex(theirsAfter, theirs, common, anchorIndex);
			addGroups(-1);
			for (int i = 0; i < baseOrder.Count; i++)
			{
				result.Add(baseOrder[i]);
				addGroups(i);
			}
			if (rule == MergeOrderRules.Rule0MergeElementsWithoutRegardToOrder)
				result.AddRange(theirs.Where(k => !inMine.Contains(k) && merged.ContainsKey(k)));
			return result;
		}

		// Items of a list that pass the test, grouped by the position in the list of the nearest
		// earlier item in common (-1: none).
		private static Dictionary<int, List<K>> Groups<K>(List<K> list, Func<K, bool> test, HashSet<K> common)
		{
			var groups = new Dictionary<int, List<K>>();
			int anchor = -1;
			for (int i = 0; i < list.Count; i++)
			{
				if (common.Contains(list[i]))
					anchor = i;
				else if (test(list[i]))
				{
					if (!groups.TryGetValue(anchor, out List<K> group))
						groups[anchor] = group = new List<K>();
					group.Add(list[i]);
				}
			}
			return groups;
		}

		// Turns groups keyed by position in their list into groups keyed by the anchor's
		// position in the merged base order.
		private static Dictionary<int, List<K>> Reindex<K>(Dictionary<int, List<K>> groups, List<K> list, HashSet<K> common,
			Dictionary<K, int> anchorIndex)
		{
			var result = new Dictionary<int, List<K>>();
			foreach (var pair in groups)
			{
				int index = pair.Key < 0 ? -1 : anchorIndex[list[pair.Key]];
				if (!result.TryGetValue(index, out List<K> group))
					result[index] = group = new List<K>();
				group.AddRange(pair.Value);
			}
			return result;
		}
	}
}
