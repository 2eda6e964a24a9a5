using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PtxUtils
{
	/// <summary>
	/// Helpers for lists and other sequences.
	/// </summary>
	public static class ListUtils
	{
		/// <summary>
		/// The numbers as text, each run of consecutive numbers as "first-last", separated by
		/// ", " (e.g. 1, 2, 3, 5 gives "1-3, 5"). The numbers are sorted and repeats dropped first;
		/// format gives the text of each number.
		/// </summary>
		public static string CreateRangeString(this IEnumerable<int> numbers, Func<int, string> format)
		{
			return CreateRangeString(numbers, 0, format);
		}

		/// <summary>
		/// As CreateRangeString(numbers, format), but with at most maxParts parts (runs or
		/// single numbers); when there are more, the text ends with ", ..." after maxParts of
		/// them. A maxParts of 0 or less means no limit.
		/// </summary>
		public static string CreateRangeString(this IEnumerable<int> numbers, int maxParts, Func<int, string> format)
		{
			List<int> sorted = numbers.Distinct().OrderBy(n => n).ToList();
			var parts = new List<string>();
			for (int i = 0; i < sorted.Count; )
			{
				int j = i;
				while (j + 1 < sorted.Count && sorted[j + 1] == sorted[j] + 1)
					j++;
				parts.Add(j == i ? format(sorted[i]) : format(sorted[i]) + "-" + format(sorted[j]));
				i = j + 1;
			}
			if (maxParts > 0 && parts.Count > maxParts)
				return string.Join(", ", parts.Take(maxParts)) + ", ...";
			return string.Join(", ", parts);
		}

		/// <summary>
		/// The numbers of a text such as "1-3, 5" (runs and single numbers separated by commas,
		/// spaces or semicolons), in the order written. Throws FormatException for other text.
		/// </summary>
		public static List<int> ParseIntegerList(string text)
		{
			var result = new List<int>();
			foreach (string part in text.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int dash = part.IndexOf('-', 1);
				if (dash > 0)
				{
					int first = int.Parse(part.Substring(0, dash), CultureInfo.InvariantCulture);
					int last = int.Parse(part.Substring(dash + 1), CultureInfo.InvariantCulture);
					for (int n = first; n <= last; n++)
						result.Add(n);
				}
				else
					result.Add(int.Parse(part, CultureInfo.InvariantCulture));
			}
			return result;
		}

		/// <summary>
		/// True when both sequences hold the same values, each as many times, in any order. Two
		/// nulls are equal; null and a sequence are not.
		/// </summary>
		public static bool ListsContainSameValues<T>(IEnumerable<T> a, IEnumerable<T> b)
		{
			return KeyedSetsEqual(a, b);
		}

		/// <summary>
		/// True when both sequences hold the same items, each as many times, in any order,
		/// compared by the comparer (the default one when null). Two nulls are equal.
		/// </summary>
		public static bool KeyedSetsEqual<T>(this IEnumerable<T> a, IEnumerable<T> b, IEqualityComparer<T> comparer = null)
		{
			if (ReferenceEquals(a, b))
				return true;
			if (a == null || b == null)
				return false;
			comparer = comparer ?? EqualityComparer<T>.Default;
			var counts = new Dictionary<Wrapper<T>, int>(new WrapperComparer<T>(comparer));
			int total = 0;
			foreach (T item in a)
			{
				var key = new Wrapper<T>(item);
				counts.TryGetValue(key, out int count);
				counts[key] = count + 1;
				total++;
			}
			foreach (T item in b)
			{
				var key = new Wrapper<T>(item);
				if (!counts.TryGetValue(key, out int count) || count == 0)
					return false;
				counts[key] = count - 1;
				total--;
			}
			return total == 0;
		}

		/// <summary>
		/// Inserts the items into the list at the index.
		/// </summary>
		public static void AddRange<T>(this List<T> list, int index, IEnumerable<T> items)
		{
			list.InsertRange(index, items);
		}

		// Lets null items be dictionary keys.
		private readonly struct Wrapper<T>
		{
			public readonly T Item;

			public Wrapper(T item)
			{
				Item = item;
			}
		}

		private sealed class WrapperComparer<T> : IEqualityComparer<Wrapper<T>>
		{
			private readonly IEqualityComparer<T> comparer;

			public WrapperComparer(IEqualityComparer<T> comparer)
			{
				this.comparer = comparer;
			}

			public bool Equals(Wrapper<T> x, Wrapper<T> y)
			{
				return comparer.Equals(x.Item, y.Item);
			}

			public int GetHashCode(Wrapper<T> obj)
			{
				return obj.Item == null ? 0 : comparer.GetHashCode(obj.Item);
			}
		}
	}
}
