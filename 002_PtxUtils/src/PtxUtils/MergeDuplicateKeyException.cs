using System;

namespace PtxUtils
{
	/// <summary>
	/// Thrown by a list merge when one list holds two items with the same key.
	/// </summary>
	public class MergeDuplicateKeyException : Exception
	{
		/// <summary>
		/// Creates the exception for the second item found with a key already seen.
		/// </summary>
		public MergeDuplicateKeyException(object item1) : base("Two items of a merged list have the same key.")
		{
			Item1 = item1;
		}

		/// <summary>
		/// The item whose key was already used in its list.
		/// </summary>
		public object Item1 { get; }
	}
}
