// Stand-in for the SIL.Extensions library (not available here): only the members this project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SIL.Extensions
{
	/// <summary>
	/// Extension methods on dictionaries.
	/// </summary>
	public static class DictionaryExtensions
	{
		/// <summary>
		/// Removes every entry for which the predicate is true.
		/// </summary>
		public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate)
		{
			foreach (KeyValuePair<TKey, TValue> entry in dictionary.Where(predicate).ToList())
				dictionary.Remove(entry.Key);
		}
	}
}
