/*
 * Selects comment threads whose edit, creation or resolution time falls inside an inclusive range
 * of days, and describes and compares that selection. The constructor stores the simplified start
 * and end and derives an end-of-day bound once. Accept, Description and Equals use that bound, not
 * the raw end. Accept chooses which comment's time to test from the date type: any comment, the
 * first one, or the latest one carrying a status.
 */
using PtxUtils;
using System;
using System.Linq;
using System.Text;

namespace Paratext.Data.ProjectComments.Filters
{
    public class DateFilter : ThreadFilter
    {
        public enum DateTypes
        {
            Edited = 1,
            Created = 2,
            Resolved = 3,
        }

        /// <summary>
        /// Upper bound for every comparison: EndDate plus 23:59:59, so an end at midnight takes in
        /// the whole of that day.
        /// </summary>
        private readonly DateTimeOffset endDateEndOfDay;
        private readonly DateTypes dateType;
        private readonly DateTimeOffset startDate;
        private readonly DateTimeOffset endDate;

        public DateFilter(DateTypes dateType, DateTimeOffset startDate, DateTimeOffset endDate)
        {
            this.dateType = dateType;
            this.startDate = DateTimeUtils.Simplify(startDate);
            this.endDate = DateTimeUtils.Simplify(endDate);

            // This reads EndDate, so endDate must already be assigned above; an EndDate of
            // 00:00:00 yields 23:59:59 on the same day.
            endDateEndOfDay = EndDate.Add(new TimeSpan(23, 59, 59));
        }

        public override Data.Filters.FilterComponent<Data.ProjectComments.CommentThread> Clone()
        {
            return new DateFilter(DateType, StartDate, EndDate);
        }

        public DateTypes DateType
        {
            get { return dateType; }
        }

        public DateTimeOffset StartDate
        {
            get { return startDate; }
        }

        public DateTimeOffset EndDate
        {
            get { return endDate; }
        }

        public DateTimeOffset EndDateEndOfDay
        {
            get { return endDateEndOfDay; }
        }

        public override int Priority
        {
            get { return 60; }
        }

        public override bool Accept(Data.ProjectComments.CommentThread item)
        {
            Data.ProjectComments.Comment comment;
            switch (DateType)
            {
                case DateTypes.Edited:
                    // Accepts when at least one comment in the thread, at any position, has a time
                    // inside the range.
                    return item.Comments.Any(c => StartDate <= c.DateTime && c.DateTime <= endDateEndOfDay);

                case DateTypes.Created:
                    // The first comment in the list supplies the creation time, so the thread must
                    // hold at least one comment.
                    comment = item.Comments[0];
                    return StartDate <= comment.DateTime && comment.DateTime <= endDateEndOfDay;

                case DateTypes.Resolved:
                    // Walks back from the newest comment and stops at the first one with a status
                    // other than Unspecified. If the last comment is Unspecified and the one
                    // before it Resolved, that earlier comment's time is the one tested. A thread
                    // with no status-bearing comment is rejected.
                    for (int i = item.Comments.Count - 1; i >= 0; i--)
                    {
                        comment = item.Comments[i];
                        if (comment.Status != Data.ProjectComments.NoteStatus.Unspecified)
                        {
                            return (comment.Status == Data.ProjectComments.NoteStatus.Resolved
                                && StartDate <= comment.DateTime && comment.DateTime <= endDateEndOfDay);
                        }
                    }
                    return false;

                default:
                    return false;
            }
        }

        public override string Description
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                switch (DateType)
                {
                    case DateTypes.Edited:
                        sb.Append(NetLoc.Localizer.Str("Date Changed"));
                        break;
                    case DateTypes.Created:
                        sb.Append(NetLoc.Localizer.Str("Date Created"));
                        break;
                    case DateTypes.Resolved:
                        sb.Append(NetLoc.Localizer.Str("Date Resolved"));
                        break;
                    default:
                        sb.Append("Unknown date type");
                        break;
                }
                // When start and end are the same midnight, the span is 23:59:59, under 24 hours,
                // so one date is shown; an end one day later gives 47:59:59 and a range.
                if ((endDateEndOfDay - StartDate).TotalHours < 24)
                    sb.AppendFormat(" ({0})", StartDate.ToString("d"));
                else
                    sb.AppendFormat(" ({0} - {1})", StartDate.ToString("d"), endDateEndOfDay.ToString("d"));
                return sb.ToString();
            }
        }

        protected override bool Equals(Data.Filters.FilterComponent<Data.ProjectComments.CommentThread> other)
        {
            var otherDate = other as DateFilter;
            // Compares the end-of-day bound instead of EndDate. DateTimeOffset equality compares
            // instants, so equal times in different offsets count as equal.
            return (otherDate != null && DateType == otherDate.DateType
                    && StartDate == otherDate.StartDate && endDateEndOfDay == otherDate.endDateEndOfDay);
        }
    }
}
