// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace SIL.WritingSystems
{
	/// <summary>
	/// The registered subtags of one kind, in registry order, looked up by code ignoring case.
	/// </summary>
	public class SubtagCollection<T> : IEnumerable<T> where T : Subtag
	{
		private readonly List<T> items = new List<T>();
		private readonly Dictionary<string, T> byCode = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

		internal SubtagCollection(IEnumerable<T> subtags)
		{
			foreach (T subtag in subtags)
			{
				items.Add(subtag);
				byCode[subtag.Code] = subtag;
			}
		}

		/// <summary>
		/// Finds the subtag with this code (any case); false when it isn't registered.
		/// </summary>
		public bool TryGet(string code, out T subtag)
		{
			subtag = null;
			return code != null && byCode.TryGetValue(code, out subtag);
		}

		/// <summary>
		/// The subtags in registry order.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
