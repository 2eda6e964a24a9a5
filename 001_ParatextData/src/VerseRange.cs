using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A range of verses from a first to a last verse (one verse when only one is given).
	/// </summary>
	public sealed class VerseRange
	{
		private readonly VerseRef start;
		private readonly VerseRef end;

		/// <summary>
		/// A range from start to end.
		/// </summary>
		public VerseRange(VerseRef start, VerseRef end)
		{
			this.start = start;
			this.end = end;
		}

		/// <summary>
		/// A range of one verse.
		/// </summary>
		public VerseRange(VerseRef verse) : this(verse, verse)
		{
		}

		/// <summary>
		/// The range as "first-last".
		/// </summary>
		public override string ToString()
		{
			return Equals(start, end) ? start.ToString() : start + "-" + end;
		}
	}
}
