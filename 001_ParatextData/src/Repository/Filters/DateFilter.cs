using System;
using NetLoc;
using Paratext.Data.Filters;

namespace Paratext.Data.Repository.Filters
{
	/// <summary>
	/// Keeps the revisions committed between two times (both included).
	/// </summary>
	public sealed class DateFilter : FilterComponent<RevisionChangeInfo>
	{
		/// <summary>
		/// Creates the filter for the times between which revisions are kept.
		/// </summary>
		public DateFilter(DateTimeOffset dateStart, DateTimeOffset dateEnd)
		{
			DateStart = dateStart;
			DateEnd = dateEnd;
		}

		/// <summary>
		/// The earliest commit time kept.
		/// </summary>
		public DateTimeOffset DateStart { get; }

		/// <summary>
		/// The latest commit time kept.
		/// </summary>
		public DateTimeOffset DateEnd { get; }

		/// <summary>
		/// Makes an independent copy of the filter.
		/// </summary>
		public override FilterComponent<RevisionChangeInfo> Clone() => new DateFilter(DateStart, DateEnd);

		/// <summary>
		/// Priority in applying filters (higher numbers used first).
		/// </summary>
		public override int Priority => 600;

		/// <summary>
		/// True when the revision was committed between the two times.
		/// </summary>
		public override bool Accept(RevisionChangeInfo item)
		{
			DateTimeOffset time = item.Revision.CommitTimeStamp;
			return time >= DateStart && time <= DateEnd;
		}

		/// <summary>
		/// User-level description of this filter.
		/// </summary>
		public override string Description => string.Format(Localizer.Str("DateFilter_1", "Changed from {0:d} to {1:d}"),
			DateStart.LocalDateTime, DateEnd.LocalDateTime);

		/// <summary>
		/// True when the other filter keeps the same times.
		/// </summary>
		protected override bool Equals(FilterComponent<RevisionChangeInfo> other) =>
			other is DateFilter filter && filter.DateStart == DateStart && filter.DateEnd == DateEnd;
	}
}
