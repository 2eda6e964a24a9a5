using System.Collections.Generic;

namespace PtxUtils
{
	/// <summary>
	/// Finds the differences between two lists (Myers' algorithm: a shortest edit script of
	/// deletions from the first list and insertions from the second).
	/// </summary>
	public static class DiffEngine
	{
		/// <summary>
		/// One place where the lists differ: deletedA items of list A from StartA are replaced by
		/// insertedB items of list B from StartB.
		/// </summary>
		public struct Item
		{
			/// <summary>Index in list A of the first item deleted (or where the insertion goes).</summary>
			public int StartA;
			/// <summary>Index in list B of the first item inserted (or where the deletion is).</summary>
			public int StartB;
			/// <summary>Number of items of A deleted.</summary>
			public int deletedA;
			/// <summary>Number of items of B inserted.</summary>
			public int insertedB;

			/// <summary>
			/// Creates an item.
			/// </summary>
			public Item(int startA, int startB, int deletedA, int insertedB)
			{
				StartA = startA;
				StartB = startB;
				this.deletedA = deletedA;
				this.insertedB = insertedB;
			}
		}

		/// <summary>
		/// The places where a and b differ, in order; items are compared by their Equals.
		/// </summary>
		public static List<Item> Diff<T>(IList<T> a, IList<T> b)
		{
			var comparer = EqualityComparer<T>.Default;
			int n = a.Count, m = b.Count, max = n + m;
			int offset = max + 1;
			var v = new int[2 * max + 3];
			var trace = new List<int[]>();
			bool done = false;
			for (int d = 0; d <= max && !done; d++)
			{
				trace.Add((int[])v.Clone());
				for (int k = -d; k <= d; k += 2)
				{
					int x = k == -d || (k != d && v[k - 1 + offset] < v[k + 1 + offset]) ?
						v[k + 1 + offset] : v[k - 1 + offset] + 1;
					int y = x - k;
					while (x < n && y < m && comparer.Equals(a[x], b[y]))
					{
						x++;
						y++;
					}
					v[k + offset] = x;
					if (x >= n && y >= m)
					{
						done = true;
						break;
					}
				}
			}

			// Walk back through the rounds to mark which items are kept, deleted or inserted.
			var deleted = new bool[n];
			var inserted = new bool[m];
			int cx = n, cy = m;
			for (int d = trace.Count - 1; d > 0; d--)
			{
				int[] pv = trace[d];
				int k = cx - cy;
				int prevK = k == -d || (k != d && pv[k - 1 + offset] < pv[k + 1 + offset]) ? k + 1 : k - 1;
				int prevX = pv[prevK + offset];
				int prevY = prevX - prevK;
				while (cx > prevX && cy > prevY)
				{
					cx--;
					cy--;
				}
				if (cx == prevX)
					inserted[prevY] = true;
				else
					deleted[prevX] = true;
				cx = prevX;
				cy = prevY;
			}

			var items = new List<Item>();
			int ia = 0, ib = 0;
			while (ia < n || ib < m)
			{
				if (ia < n && ib < m && !deleted[ia] && !inserted[ib])
				{
					ia++;
					ib++;
					continue;
				}
				var item = new Item(ia, ib, 0, 0);
				while (ia < n && deleted[ia])
				{
					ia++;
					item.deletedA++;
				}
				while (ib < m && inserted[ib])
				{
					ib++;
					item.insertedB++;
				}
				items.Add(item);
			}
			return items;
		}
	}
}
