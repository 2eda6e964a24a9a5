using Paratext.Data.Filters;
using Paratext.Data.ProjectComments;
using NetLoc;

namespace Paratext.Data.ProjectComments.Filters
{
	/// <summary>
	/// Filters on the read, resolved or review status of a thread
	/// </summary>
	public class StatusFilter : ThreadFilter
	{
		/// <summary>
		/// The kind of status this filter is obtaining.
		/// </summary>
		public enum StatusTypes
		{
			Unread = 1,
			Read = 2,
			Unresolved = 3,
			Resolved = 4,
			Unreviewed = 5,
			Accepted = 6,
			Declined = 7
		};

		/// <summary>
		/// What kind of status do you care about? Read/unread, unresolved/resolved or review status.
		/// </summary>
		public StatusTypes StatusType { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusFilter" /> class.
		/// </summary>
		/// <param name="statusType"> Type of status in the filter. </param>
		public StatusFilter(StatusTypes statusType)
		{
			StatusType = statusType;
		}

		public override FilterComponent<CommentThread> Clone()
		{
			return new StatusFilter(StatusType);
		}

		/// <summary>
		/// Presumably the order filters are applied in; the shown filters use 10, 30 and 40.
		/// </summary>
		public override int Priority { get { return 10; } }

		/// <summary>
		/// Determines whether the specified item should be accepted into consideration by the given filter.
		/// </summary>
		/// <param name="item"> The item to test for accepting. </param>
		/// <returns> True if the comment should be testable by this filter; otherwise false. </returns>
		public override bool Accept(CommentThread item)
		{
			switch (StatusType)
			{
				case StatusTypes.Read:
					return ThreadStatus.IsThreadRead(item);
				case StatusTypes.Unread:
					return !ThreadStatus.IsThreadRead(item);
				case StatusTypes.Resolved:
					// A resolved thread is one whose status is Deleted.
					return item.Status == NoteStatus.Resolved;
				case StatusTypes.Unresolved:
					return item.Status != NoteStatus.Resolved;
				case StatusTypes.Unreviewed:
					// Review states are compared as exact, case-sensitive strings.
					return item.SharedStatus == "unreviewed";
				case StatusTypes.Accepted:
					return item.SharedStatus == "accepted";
				case StatusTypes.Declined:
					return item.SharedStatus == "declined";
			}
			// An undefined status value matches no thread.
			return false;
		}

		public override string Description
		{
			get
			{
				switch (StatusType)
				{
					case StatusTypes.Read:
						return Localizer.Str("Read");
					case StatusTypes.Unread:
						return Localizer.Str("Unread");
					case StatusTypes.Resolved:
						return Localizer.Str("Resolved");
					case StatusTypes.Unresolved:
						return Localizer.Str("Unresolved");
					case StatusTypes.Unreviewed:
						return Localizer.Str("Unreviewed");
					case StatusTypes.Accepted:
						return Localizer.Str("Accepted");
					case StatusTypes.Declined:
						return Localizer.Str("Declined");
					default:
						return "Unknown status";
				}
			}
		}

		protected override bool Equals(FilterComponent<CommentThread> other)
		{
			StatusFilter otherFilter = other as StatusFilter;
			return otherFilter != null && StatusType == otherFilter.StatusType;
		}
	}
}
