using System;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// This class is meant to be used for storing objects (e.g., keys) that need to be
	/// sorted by Scripture Reference.  It wraps the VerseRef class and is used like any
	/// other IComparable.
	/// </summary>
	public class ReferenceComparable : IComparable<ReferenceComparable>
	{
		private readonly VerseRef reference;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReferenceComparable"/> class.  Initialize an
		/// instance of ReferenceComparable with a reference.
		/// </summary>
		/// <param name="reference">A verse reference to store.</param>
		public ReferenceComparable(VerseRef reference)
		{
			this.reference = reference;
		}

		/// <summary>Compares the current instance with another object of the same type and
		/// returns an integer that indicates whether the current instance precedes, follows,
		/// or occurs in the same position in the sort order as the other object.</summary>
		/// <param name="other">An object to compare with this instance.</param>
		/// <returns>A 32-bit signed integer that indicates the relative order of the
		/// objects being compared. The return value has these meanings: <list
		/// type="table"><listheader><term>Value</term><description>Meaning</description></listheader><item><term>Less
		/// than zero</term><description>This instance precedes <paramref name="other"/> in
		/// the sort order.</description></item><item><term>Zero</term><description>This
		/// instance occurs in the same position in the sort order as <paramref
		/// name="other"/>.</description></item><item><term>Greater than
		/// zero</term><description>This instance follows <paramref name="other"/> in the
		/// sort order.</description></item></list></returns>
		public int CompareTo(ReferenceComparable other)
		{
			// Default references sort before every set reference, and two default references
			// compare as equal, so keys without a reference gather at the start.
			if (reference.IsDefault)
			{
				if (other.reference.IsDefault)
					return 0;
			}

			// From here on at most one side is default.
			if (reference.IsDefault)
				return -1;

			if (other.reference.IsDefault)
				return 1;

			// With both sides set, the order follows VerseRef's own comparison.
			return reference.CompareTo(other.reference);
		}
	}
}
