using System;

namespace PtxUtils
{
	/// <summary>
	/// Helpers for arrays.
	/// </summary>
	public static class ArrayUtils
	{
		/// <summary>
		/// A new array holding the items of a followed by those of b.
		/// </summary>
		public static T[] Concat<T>(T[] a, T[] b)
		{
			var result = new T[a.Length + b.Length];
			Array.Copy(a, result, a.Length);
			Array.Copy(b, 0, result, a.Length, b.Length);
			return result;
		}

		/// <summary>
		/// The array with exactly the given length: cut, or padded with default values.
		/// The array itself is given back when it already has that length.
		/// </summary>
		public static T[] EnsureLength<T>(T[] array, int length)
		{
			if (array.Length == length)
				return array;
			var result = new T[length];
			Array.Copy(array, result, Math.Min(length, array.Length));
			return result;
		}

		/// <summary>
		/// True when both arrays are null, or hold equal items in the same order.
		/// </summary>
		public static bool Equals<T>(T[] a, T[] b)
		{
			if (ReferenceEquals(a, b))
				return true;
			if (a == null || b == null || a.Length != b.Length)
				return false;
			return a.AsSpan().SequenceEqual(b);
		}

		/// <summary>
		/// A hash code of the bytes (0 for null).
		/// </summary>
		public static int CalculateHashCode(byte[] array)
		{
			if (array == null)
				return 0;
			var hash = new HashCode();
			hash.AddBytes(array);
			return hash.ToHashCode();
		}
	}
}
