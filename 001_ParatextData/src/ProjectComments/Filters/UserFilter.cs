using System;
using System.Collections.Generic;
using System.Linq;
using PtxUtils;
using Paratext.Data.Filters;
using Paratext.Data.ProjectComments;
using NetLoc;

namespace Paratext.Data.ProjectComments.Filters
{
	/// <summary>
	/// Filters on user-related actions
	/// </summary>
	public class UserFilter : ThreadFilter
	{
		/// <summary>
		/// Types of user-related actions
		/// </summary>
		public enum UserActionType
		{
			Assigned = 1,
			Edited = 2,
			Commented = 3,
			Created = 4,
			Resolved = 5
		}

		/// <summary> Action performed </summary>
		public UserActionType UserAction { get; private set; }

		// cache the results of the localize method
		public static string unassignedStr;
		/// <summary>
		/// Set through the localizer callback, so it follows the current UI language; both stay
		/// null until it first runs.
		/// </summary>
		public static string teamStr;

		static UserFilter()
		{
			Localizer.Default.RegisterAndUpdateLocUpdater(new SimpleLocUpdater(loc =>
			{
				unassignedStr = Localizer.Str("(Unassigned)");
				teamStr = Localizer.Str("(Team)");
			}));
		}

		private readonly List<string> userNames;
		public UserFilter(UserActionType userAction, params string[] userNames)
			: this(userAction, userNames.ToList())
		{ }

		public UserFilter(UserActionType userAction, List<string> userNames)
		{
			this.UserAction = userAction;
			this.userNames = userNames;
		}

		/// <summary> User names for the filter </summary>
		public IEnumerable<string> UserNames
		{
			get { return userNames; }
		}

		public override FilterComponent<CommentThread> Clone()
		{
			return new UserFilter(UserAction, userNames);
		}

		public override int Priority { get { return 40; } }

		/// <summary>
		/// Determines whether the specified item should be accepted into consideration by the given filter.
		/// </summary>
		/// <param name="item"> The item to test for accepting. </param>
		/// <returns> True if the comment should be testable by this filter; otherwise false. </returns>
		public override bool Accept(CommentThread item)
		{
			switch (UserAction)
			{
				case UserActionType.Assigned:
					return userNames.Contains(item.AssignedUser);
				case UserActionType.Commented:
					// Starts at 1 because the first comment creates the thread; comments with
					// empty text are skipped.
					for (var i = 1; i < item.Comments.Count; i++)
					{
						if (item.Comments[i].Contents != null &&
							!String.IsNullOrEmpty(item.Comments[i].Contents.InnerText))
						{
							if (userNames.Contains(item.Comments[i].User))
								return true;
						}
					}
					return false;
				case UserActionType.Created:
					// Throws if the thread has no comments.
					return userNames.Contains(item.Comments[0].User);
				case UserActionType.Edited:
					return userNames.Exists(user => item.Comments.Exists(c => c.User == user));
				case UserActionType.Resolved:
					// Only the latest comment that set a status counts: the thread counts as
					// resolved by a user only if that comment resolved it and the user wrote it.
					for (var i = item.Comments.Count - 1; i >= 0; i--)
					{
						Comment c = item.Comments[i];
						if (c.Status != NoteStatus.Unspecified)
						{
							return c.Status == NoteStatus.Resolved && userNames.Contains(c.User);
						}
					}
					return false;
				default: // unimplemented action type
					return false;
			}
		}

		public override string Description
		{
			get
			{
				var userList = string.Join(", ", LocalizedUsers);
				switch (UserAction)
				{
					case UserActionType.Assigned:
						return String.Format(Localizer.Str("Assigned to {0}"), userList);
					case UserActionType.Edited:
						return String.Format(Localizer.Str("Any action by {0}"), userList);
					case UserActionType.Commented:
						return String.Format(Localizer.Str("Comments by {0}"), userList);
					case UserActionType.Created:
						return String.Format(Localizer.Str("Created by {0}"), userList);
					case UserActionType.Resolved:
						return String.Format(Localizer.Str("Resolved by {0}"), userList);
					default:
						return "Unknown action";
				}
			}
		}

		protected override bool Equals(FilterComponent<CommentThread> other)
		{
			UserFilter otherFilter = other as UserFilter;
			return otherFilter != null && UserAction == otherFilter.UserAction &&
				userNames.Count == otherFilter.userNames.Count &&
				userNames.TrueForAll(name => otherFilter.userNames.Contains(name));
		}

		/// <summary> Uses UserFilter method to localize the usernames.  Useful for readable display. </summary>
		private IEnumerable<string> LocalizedUsers
		{
			get
			{
				foreach (var userName in userNames)
				{
					// The "reviewed" token is shown as CommentThread.ReviewedUser instead of a
					// user name.
					if (userName == "reviewed")
						yield return CommentThread.ReviewedUser;
					else
						yield return GetLocalizedUsername(userName);
				}
			}
		}

		/// <summary>
		/// Converts user name token to a localized display name (swapping out "" and "Team" tokens)
		/// </summary>
		[StableAPI]
		public static string GetLocalizedUsername(string user)
		{
			// "Team" and the empty name (unassigned) are tokens shown as localized labels.
			return user == "Team" ? teamStr :
				user == "" ? unassignedStr : user;
		}

		/// <summary>
		/// Converts from localized display name back to username token (swapping out "" and "Team" tokens)
		/// </summary>
		[StableAPI]
		public static string GetUsernameFromLocalized(string localizedUser)
		{
			// Null or empty input gives null, not the empty unassigned token; only the localized
			// unassigned label maps back to "".
			if (String.IsNullOrEmpty(localizedUser))
				return null;
			return localizedUser == teamStr ? "Team" :
				localizedUser == unassignedStr ? "" : localizedUser;
		}
	}
}
