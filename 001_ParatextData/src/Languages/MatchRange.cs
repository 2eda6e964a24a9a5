using System.Text.RegularExpressions;
using Paratext.Data.Languages;
using SIL.Scripture;
using PtxUtils;

namespace Paratext.Data.Languages {
	/// <summary>
	/// A match within a given string.
	/// </summary>
	public sealed class MatchRange {

		/// <summary>
		/// Match range start
		/// </summary>
		public readonly int Start;

		/// <summary>
		/// Match range length
		/// </summary>
		public readonly int Length;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Paratext.MatchRange"/> class.
		/// </summary>
		/// <param name="start">Start.</param>
		/// <param name="length">Length.</param>
		public MatchRange(int start, int length) {
			Start = start;
			Length = length;
		}

		/// <summary>
		/// To be like range endings
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj) {
			// Equality is by value on both fields, so two ranges with the same start and length
			// compare equal even when they come from different searches.
			return obj is MatchRange && ((MatchRange)obj).Start == Start && ((MatchRange)obj).Length == Length;
		}

		/// <summary>
		/// Get the hash code.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {
			// The hash is consistent with Equals, but different ranges with the same sum collide,
			// e.g. (2,5) and (5,2) both hash to 7.
			return Start + Length;
		}
	}
}
