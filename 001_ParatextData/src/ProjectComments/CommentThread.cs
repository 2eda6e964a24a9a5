using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.ProjectComments
{
	#region Class CommentThread
	/// <summary>
	/// All the comments in a single discussion, and the verses associated with them.
	/// </summary>
	public class CommentThread
	{
		public const string unassignedUser = "";
		public const string teamUser = "Team";
		public static string ReviewedUser
		{
			get { return NetLoc.Localizer.Str("CommentThread_1", "(Reviewed)"); }
		}

		#region Need to keep track of the ScrText that this CommentThread is in.
		// Because we have started going cross-project.

		#region Member variable CommentThread.ScrText
		/// <summary>
		/// The ScrText we're constructed from.
		/// </summary>
		[XmlIgnore]
		public ScrText ScrText { get; set; }
		/// <summary>
		/// For xml serialization.
		/// </summary>
		public string ScrTextName
		{
			get { return ScrText?.Name; }

			// Throws so that deserialization cannot set a name without the project; ScrText must
			// be assigned separately after loading.
			set { throw new InvalidOperationException("ScrTextName can not be set. Use ScrText instead.");}
		}
		/// <summary>
		/// The name of the ScrText, to provide context about where the given comment thread is referred to
		/// (e.g. from a project' Resource Comments tab) to the CommentThreadStatus, which doesn't itself
		/// retain context.
		/// </summary>
		public string ContextScrTextName { get; set; }
		#endregion

		#endregion

		#region Properties
		[XmlIgnore]
		Comment FirstComment
		{
			get { return (Comments != null && Comments.Count > 0) ? Comments[0] : null; }
		}

		/// <summary>
		/// All the comments in the thread that have not been deleted.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<Comment> ActiveComments => Comments.Where(c => !c.Deleted);

		/// <summary>
		/// Gets the Id for the thread. Matches the  <see cref="Comment.Thread"/> for all the comments in the thread.
		/// </summary>
		public string Id => FirstComment?.Thread ?? "";

		/// <summary>
		/// Get the newest comment in this thread.
		/// </summary>
		public Comment LastComment => Comments[Comments.Count - 1];

		/// <summary>
		/// Gets the VerseText from the first comment, if there is one.
		/// </summary>
		public string OriginalVerseText
		{
			get
			{
				return (!string.IsNullOrEmpty(FirstComment?.Verse)) ? FirstComment?.Verse : "";
			}
		}

		/// <summary>
		/// Is this a Spelling note?
		/// </summary>
		public bool IsSpellingNote
		{
			// Tag ids -2 and -3 are checked on the first comment only, so a tag added later does
			// not change the note kind.
			get { return FirstComment?.TagsAddedIds.Contains(CommentTag.spellingTagId) == true; }
		}


		/// <summary>
		/// Is this a back-translation note?
		/// </summary>
		public bool IsBTNote
		{
			get { return FirstComment?.TagsAddedIds.Contains(CommentTag.biblicalTermTagId) == true; }
		}

		/// <summary>
		/// Gets the verse ref.
		/// </summary>
		public VerseRef VerseRef
		{
			get
			{
				if(Comments.Count == 0)
					return default(VerseRef);

				// Find the most recent location where the thread has been reattached.
				VerseRef vr = Comments[0].VerseRef;
				// The newest reattachment wins; without one, the first comment's location is used.
				// The project's versification is then applied in both cases.
				for (int i = Comments.Count - 1; i >= 0; i--)
				{
					ScriptureSelection selection = Comments[i].ReattachedLocation;
					if (selection != null)
					{
						vr = selection.VerseRef;
						break;
					}
				}
				vr.Versification = ScrText.Settings.Versification;
				return vr;
			}
		}

		/// <summary>
		/// Gets the modified date, which is the time of the most recent comment in the thread.
		/// </summary>
		public DateTimeOffset ModifiedDate
		{
			get { return Comments[Comments.Count - 1].DateTime; }
		}
		#endregion

		#region Annotation System Properties


		/// <summary>
		/// Gets the status of the comment thread.  The thread status is the status of the last comment in the thread.
		/// However, a comment does not always change the thread status, so we search from the end until we
		/// find a commentj with non-default status.
		/// </summary>
		[XmlIgnore]
		public Enum<NoteStatus> Status
		{
			get
			{
				for (int i = Comments.Count - 1; i >= 0; i--)
				{
					if (Comments[i].Status != NoteStatus.Unspecified)
						return Comments[i].Status;
				}
				return NoteStatus.Todo;
			}
			set
			{
				// Setting clears the last comment's status before comparing, so the getter then
				// reports the status inherited from earlier comments. The new value is written
				// only if it differs from that inherited status, so reassigning the current status
				// leaves the last comment Unspecified.
				var last = LastComment;
				last.Status = NoteStatus.Unspecified;
				// Don't setStatus if there's no change. But if there was a change, record it even if a matching status was
				// recorded farther back in the thread, to clarify that there was a discussion about the intervening status change.
				if (Status != value)
					last.Status = value;
			}
		}

		/// <summary>
		/// Gets the type of the comment thread. The thread type is the type of the first comment in the thread.
		/// </summary>
		/// <value>The type of the thread.</value>
		public Enum<NoteType> Type
		{
			get
			{
				return FirstComment?.Type ?? NoteType.Unspecified;
			}
		}

		#region Sharing
		/// <summary>
		/// Gets or sets the status of whether the thread is Shared
		/// </summary>
		[XmlIgnore]
		public string SharedStatus
		{
			get
			{
				//most recent is last in thread
				var result = FindMostRecentElementValue(CommentElementType.SharedStatus);
				if (result == null) //no shared status found in this thread
				{
					return "";
				}
				return result;
			}
			set { SetElementValueOnLastElement(CommentElementType.SharedStatus, value); }
		}

		#endregion

		/// <summary>
		/// The name of the user who has the note assigned for action.
		/// </summary>
		/// <value>Name of the assigned user.</value>
		public string AssignedUser
		{
			get
			{
				//most recent is last in thread
				var result = FindMostRecentElementValue(CommentElementType.AssignedUser);
				if (result != null)
				{
					return result;
				}
				//no assignee found in this thread
				return (Status == NoteStatus.Done) ? ReviewedUser : "";
			}
			set {
				SetElementValueOnLastElement(CommentElementType.AssignedUser, value);
			}
		}

		/// <summary>
		/// The name of the user the last comment in the thread is to be read by.
		/// Is empty if unspecified, or "Team" if unspecified and thread has Status = Done.
		/// </summary>
		/// <value>Name of the user replying to, or to be replied to.</value>
		public string ReplyToUser
		{
			get
			{
				//most recent is last in thread
				var result = FindMostRecentElementValue(CommentElementType.ReplyToUser);
				if (result != null)
				{
					return result;
				}
				//no replyto found in this thread
				return (Status == NoteStatus.Done) ? teamUser : "";
			}
		   set
			{
				SetElementValueOnLastElement(CommentElementType.ReplyToUser, value);
			}
		}

		/// <summary>
		/// Gets the scripture selection corresponding to this CommentThread's first comment.
		/// </summary>
		[XmlIgnore]
		public ScriptureSelection OriginalScriptureSelection
		{
			get
			{
				if (FirstComment == null)
				{
					return null;
				}
				VerseRef vr = FirstComment.VerseRef;
				vr.Versification = ScrText.Settings.Versification;
				return new ScriptureSelection(vr, FirstComment.SelectedText, FirstComment.StartPosition,
					FirstComment.ContextBefore, FirstComment.ContextAfter);
			}
		}

		/// <summary>
		/// Gets the scripture selection corresponding to this CommentThread's most recent comment.
		/// </summary>
		[XmlIgnore]
		public ScriptureSelection ScriptureSelection
		{
			get
			{
				if(Comments.Count == 0)
					return null;

				// Find the most recent location where the thread has been reattached.
				for (int i = Comments.Count - 1; i >= 0; i--)
				{
					ScriptureSelection selection = Comments[i].ReattachedLocation;
					if (selection != null)
						return selection;
				}
				return OriginalScriptureSelection;
			}
		}

		/// <summary>
		/// Is this thread for a consultant note that is not a Publishable Tip
		/// or a plain Correction (or MisspelledWord)?
		/// </summary>
		public bool IsConsultantNote
		{
			get
			{
				// ScrTextName is derived from ScrText, so both checks fail together. Without a
				// project, the thread is treated as neither a consultant nor an anthropology note.
				if (string.IsNullOrEmpty(ScrTextName) || ScrText == null)
					return false;
				return ScrText.Settings.TranslationInfo.Type.IsNoteType();
			}
		}

		/// <summary>
		/// Is this thread for a Global Anthropology Note?
		/// </summary>
		public bool IsGlobalAnthroNote
		{
			get
			{
				if (string.IsNullOrEmpty(ScrTextName) || ScrText == null)
					return false;
				return ScrText.Settings.TranslationInfo.Type == ProjectType.GlobalAnthropologyNotes;
			}
		}

		/// <summary>
		/// Does the thread need to have its creator do the resolving?
		/// </summary>
		public virtual bool ThreadNeedsCreatorResolve
		{
			get
			{
				var tags = CommentTags.Get(ScrText);
				// Uses the active tags from TagIds, including the default tag 1 and the conflict
				// tag -1, so tags.Get must resolve those ids.
				return this.TagIds.Any(id => tags.Get(id).CreatorResolve);
			}
		}

		/// <summary>
		/// Read status to display for this comment thread, based (if it identifies a
		/// valid text) upon both its read status and a logical comparison of project
		/// type and location where this comment is being shown (according to
		/// ScrTextName and ContextScrTextName).
		///
		/// Currently, if a note has a published reviewer tag and is displayed in a
		/// consultant note set, the note will showed the unread signifier when it
		/// should now show the read signifier.
		/// </summary>
		/// <returns>The read status based on the application context where this
		/// comment is being displayed.</returns>
		public TagReadStatus ReadStatusForText =>
			(string.IsNullOrEmpty(ScrTextName) || ScrText == null ||
			 ScrText.Settings.TranslationInfo.Type.IsNoteType()) ?
				TagReadStatus.Read :
				ReadStatus;

		/// <summary>
		/// Read status of this notes
		/// </summary>
		/// <returns>Read status</returns>
		public TagReadStatus ReadStatus
		{
			get
			{
				if (string.IsNullOrEmpty(ScrTextName) || ScrText == null)
					return TagReadStatus.Read;

				if (!ThreadStatus.IsThreadRead(this))
				{
					return TagReadStatus.Unread;
				}
				return TagReadStatus.Read;
			}
		}
		/// <summary>
		/// The number of comments considered for read / unread signifiers.  Should exclude a
		/// final blank comment that we created to comply with read-unread signifier guidelines.
		/// </summary>

		public int ReadStatusCommentCount
		{
			get
			{
				var commentCount = Comments.Count;
				// Only one trailing blank comment is discounted; blank comments earlier in the
				// thread still count.
				if (commentCount > 0 && Comments[commentCount - 1].IsBlank)
				{
					commentCount = commentCount - 1;
				}
				return commentCount;
			}
		}

		/// <summary>
		/// Gets the biblical term id from the first comment. Can only be set while the
		/// thread has a single comment.
		/// </summary>
		[XmlIgnore]
		public string BiblicalTermId
		{
			get { return FirstComment?.BiblicalTermId; }
			set
			{
				// Silently ignored once a reply exists, so the value stays as set when the thread
				// was created.
				if (Comments.Count == 1)
					Comments[0].BiblicalTermId = value;
			}
		}

		/// <summary>
		/// Gets the extra heading information from the first comment. Can only be set while the
		/// thread has a single comment.
		/// </summary>
		[XmlIgnore]
		public TermNoteHeadingInfo ExtraHeadingInfo
		{
			get { return FirstComment?.ExtraHeadingInfo; }
			set
			{
				if (Comments.Count == 1)
					Comments[0].ExtraHeadingInfo = value;
			}
		}

		#endregion

		#region Methods:

		/// <summary>
		/// Assumes that you're the user who wants the assigned to item.
		/// Gets an IEnumerable of users who you can assign this note to, including yourself (perhaps), the team, and unassigned.
		/// (Doesn't include the reviewed.)
		/// </summary>
		/// <returns></returns>
		[StableAPI]
		public static IEnumerable<string> GetAssignToUsers(ScrText scrText, bool includeCurrentUserInUnsharedProject = false)
		{
			// Always include all users with a role (except Observer, who can't receive assignments) in the
			// current project.
			foreach (ProjectUser projectUser in scrText.Permissions.Users
				.Where(u => u.Role != UserRoles.None && u.Role != UserRoles.Observer)
				.OrderBy(u => u.UserName))
			{
				yield return projectUser.UserName;
			}

			// In the semiabandoned but not really supported mode when the field is not shared, allow for anyone.
			// We don't necessarily want to commit to tracking any users in projects not shared so the current
			// project list is empty, but GetUsers in the dialog will not exclude you if you are there but you
			// are not shared anyway.
			if (includeCurrentUserInUnsharedProject && !scrText.Permissions.Users.Any())
			{
				yield return scrText.User.Name;
			}

			// Team and the empty unassigned value always come last; ReviewedUser is never offered.
			yield return teamUser;
			yield return unassignedUser;
		}

		/// <summary>
		/// Gets the last comment in the thread that has an assigned user stored in it.
		/// </summary>
		Comment GetLastAssignmentComment()
		{
			for (int i = Comments.Count - 1; i >= 0; i--)
			{
				if (Comments[i].AssignedUser != null)
					return Comments[i];
			}
			return null;
		}

		#region Methods: Review System
		/// <summary>
		/// Does the most recent value found in the comment thread for the ID match the input?
		/// </summary>
		/// <param name="element">The element whose value is checked.</param>
		/// <param name="numLastCommentsToSkip">Allows for peeking at a preceding non-matching
		/// value if numLastCommentsToSkip is set to some positive number up to the number
		/// of comments in a thread.</param>
		private string FindMostRecentElementValue(CommentElementType element, int numLastCommentsToSkip = 0)
		{
			// With numLastCommentsToSkip = 1 and a single comment, the loop starts at -1 and
			// returns null at once. Returns null only when no comment in range has a non-null
			// value, which callers treat as "not set".
			for (var i = Comments.Count - 1 - numLastCommentsToSkip; i >= 0; i--)
			{
				string valueFound = null;
				switch (element)
				{
					case CommentElementType.AssignedUser:
						valueFound = Comments[i].AssignedUser;
						break;
					case CommentElementType.ReplyToUser:
						valueFound = Comments[i].ReplyToUser;
						break;
					case CommentElementType.SharedStatus:
						valueFound = Comments[i].Shared;
						break;
				}
				if (valueFound != null)
				{
					return valueFound;
				}
			}
			return null;
		}

		void SetElementValueOnLastElement(CommentElementType type, string value)
		{
			// Skips the last comment so that the comparison is against the value inherited from
			// earlier comments. If that value already equals the new one, the last comment's entry
			// is cleared to null rather than repeating it.
			var currentValue = FindMostRecentElementValue(type, 1);
			// if the thread is already at the same value, set the last element (same to remove it) instead.
			LastComment.SetElementValue(type, currentValue == value ? null : value);
		}
		#endregion

		#region Methods: Fields
		private CommentField FindMostRecentInstanceOfField(string fieldName, int numCommentsToSkip = 0)
		{
			for (var i = Comments.Count - 1 - numCommentsToSkip; i >= 0; i--)
			{
				if (Comments[i].Fields != null)
				{
					var foundField = Comments[i].Fields.FirstOrDefault(f => f.Name == fieldName);
					if (foundField != null)
						return foundField;
				}
			}
			return null;
		}

		private void SetFieldOnLastComment(string fieldName, string value)
		{
			// Same rule as for elements: looks at earlier comments only, and removes the field
			// from the last comment when it would just repeat the inherited value.
			var mostRecentField = FindMostRecentInstanceOfField(fieldName, 1);
			// if the thread is already at the same value, set the last comment (same to remove it) instead.
			if (mostRecentField != null && mostRecentField.Value == value)
			{
				LastComment.RemoveField(fieldName);
				return;
			}
			LastComment.SetField(fieldName, value);
		}

		#endregion

		/// <summary>
		/// The comments that make up this thread.
		/// </summary>
		[XmlElement("Comment", typeof(Comment))]
		public List<Comment> Comments = new List<Comment>();
		#endregion

		/// <summary>
		/// Get the references of portions of the Bible text that are referenced by this
		/// thread. For the most part this is just the one VerseRef given by ScriptureSelection,
		/// but in the case of Spelling notes and consultant notes there may be more, given by
		/// the ReattachedLocation property of each comment in the note.
		/// </summary>
		public IEnumerable<ScriptureSelection> AllReferencedScriptureSelections(bool includeHiddenSelections)
		{
			// The original selection is hidden only when the first comment exists and says so. A
			// null first comment yields false here, so nothing original is returned for an empty
			// thread unless hidden selections are requested.
			bool includeOriginalSelection = includeHiddenSelections || FirstComment?.HideInTextWindow == false;
			if (IsSpellingNote || IsConsultantNote)
			{
				// Currently, only Spelling notes and consultant notes can have their comments
				// re-attached.
				if (includeOriginalSelection)
				{
					yield return OriginalScriptureSelection;
				}
				foreach (Comment comment in Comments)
				{
					if (comment.ReattachedLocation != null)
					{
						if (includeHiddenSelections || comment.HideInTextWindow == false)
						{
							yield return comment.ReattachedLocation;
						}
					}
				}
			}
			else if (includeOriginalSelection)
			{
				// For other notes only one location is returned, which is the newest reattachment
				// if there is one.
				yield return this.ScriptureSelection;
			}
		}

		/// <summary>
		/// Get the VerseRefs for all Bible text that is referenced by this thread.
		/// </summary>
		public IEnumerable<VerseRef> AllReferencedVerses(bool includeHiddenReferences)
		{
			return AllReferencedScriptureSelections(includeHiddenReferences).Select(selection => selection.VerseRef);
		}

		#region Methods for permissions-style checking for users doing things with threads.
		public bool CanCurrentUserResolve(CommentTag tag)
		{
			// This logic matches PT8's legacy behavior.
			var canResolve = !tag.CreatorResolve || ScrText.User.Name == FirstComment?.User ||
					(ScrText.Permissions.AmAdministrator && !ScrText.Settings.IsStudyBibleAdditions);

			if (canResolve && IsSpellingNote)
				return ScrText.Permissions.CanEdit(PermissionType.Spellings);
			if (canResolve && IsBTNote)
				return ScrText.Permissions.CanEdit(PermissionType.Renderings);
			return canResolve;
		}
		#endregion

		public CommentThread Clone()
		{
			return new CommentThread
			{
				ScrText = ScrText,
				ContextScrTextName = ContextScrTextName,
				Comments = new CommentList(Comments) // A shallow clone
			};
		}

		public CommentThread DeepClone()
		{
			var clone = new CommentThread
			{
				ScrText = ScrText,
				ContextScrTextName = ContextScrTextName,
				Comments = Comments.Select(c => (Comment)c.Clone()).ToList()
			};
			// The copies get a new thread id, so the deep clone is a separate thread and not a
			// second copy of this one.
			var newId = Comment.CreateThreadId();
			clone.Comments.ForEach(c => c.Thread = newId);

			return (clone);
		}

		/// <summary>
		/// Add an empty new comment to the thread, to begin typing a new comment.
		/// </summary>
		public Comment AddNewComment()
		{
			// Requires at least one existing comment and a current user. The location fields are
			// copied so that the reply stays attached where the thread currently is.
			var newComment = new Comment(ScrText.User)
			{
				// Need to make sure the new comment is as much like the last one as possible,
				// since we have not yet typed in any OriginalText, since it was filled in by the user
				SelectedText = LastComment.SelectedText,
				StartPosition = LastComment.StartPosition,
				ContextBefore = LastComment.ContextBefore,
				ContextAfter = LastComment.ContextAfter,
				Thread = FirstComment.Thread,
				VerseRefStr = FirstComment.VerseRefStr,
				Type = FirstComment.Type
			};

			// Only if we are using a different verse text (from the last saved one) do we want to save or update the them.
			var verseText = (VerseRef.IsDefault) ? string.Empty : (ScrText.Parser.GetVerseUsfmText(VerseRef, true, true) ?? string.Empty);
			if (!GetLastSavedVerseText(false).Equals(verseText, StringComparison.Ordinal))
				newComment.Verse = verseText;

			// Ensure the new comment has a date after the last comment's date. (This may mess up
			// ordering of comments that people make (against the clock, say, in a different time zone).
			// But you just can't save a comment with the same date. This is mainly an issue in automated
			// tests.
			if (Comments.Max(c => c.DateTime) >= newComment.DateTime)
				newComment.DateTime = Comments.Max(c => c.DateTime).AddMilliseconds(1);
			Comments.Add(newComment);
			return newComment;
		}

		public void SetDefaultReplyToUser(bool replyToEnabled)
		{
			string replyToUser = null;
			// A note assigned to the current user replies to whoever made the latest assignment.
			// Any other assignee is replied to directly, except Reviewed, which leaves ReplyToUser
			// unchanged.
			if (replyToEnabled && AssignedUser == ScrText.User.Name)
			{
				// if the note is assigned to the current user, we would default the replyToUser to the original author of the
				// last (perhaps only) assignment.
				var lastAssignmentComment = GetLastAssignmentComment();
				if (lastAssignmentComment != null)
				{
					replyToUser = lastAssignmentComment.User;
				}
			}
			else if (AssignedUser != ReviewedUser)
			{
				replyToUser = AssignedUser; // if note is not assigned to the current user, ReplyToUser default is AssignedUser (unless Reviewed).
			}
			if (replyToUser != null)
			{
				ReplyToUser = replyToUser;
				// If people have been removed since the note was created, don't default it to replying to someone who won't see it.
				if (replyToUser != teamUser && replyToUser != unassignedUser)
				{
					var role = ScrText.Permissions.GetRole(replyToUser);
					if (role == UserRoles.None || role == UserRoles.Observer)
						ReplyToUser = "";
				}
			}
		}

		/// <summary>
		/// Gets the VerseText from the last comment which had any.
		/// If ingoreLastComment is set to true, it will instead return the last
		/// verse text of any comment except the last one.
		/// </summary>
		/// <param name="ignoreLastComment"></param>
		/// <returns></returns>
		public string GetLastSavedVerseText(bool ignoreLastComment)
		{
			// With ignoreLastComment on a one-comment thread, the loop starts at -1 and returns an
			// empty string.
			for (int i = Comments.Count - (ignoreLastComment ? 2 : 1); i >= 0; i--)
			{
				if (!string.IsNullOrEmpty(Comments[i].Verse))
					return Comments[i].Verse;
			}
			return "";
		}

		/// <summary>
		/// Returns all the tag IDs that were active at the end of this thread.
		/// </summary>
		public IEnumerable<int> TagIds
		{
			get
			{
				// Conflict tags are special: they don't persist. We use the -1 tag to mark that
				// this thread has a conflict with another thread.
				if (Comments.Count > 0 && Type == NoteType.Conflict)
				{
					yield return CommentTag.conflictTagId;
				}
				else
				{
					// Track tags for which we have seen an action, but not yet assigned one.
					// We can't just remove tags from a list as we go because a tag could be seen multiple
					// times in the thread.
					var foundTags = new HashSet<int>();

					var foundTag = false;

					for (var index = Comments.Count - 1; index >= 0; index--)
					{
						var comment = Comments[index];

						// Only return tags that are actually present at the end of the thread. In other
						// words, if the last action we see regarding a tag is an add, we should return
						// it. If the last action we see regarding the tag is a delete, it should not be
						// returned.
						foreach (var id in comment.TagsAddedIds)
						{
							// We found a tag with an add action. If we hadn't already seen a delete action
							// regarding the tag earlier in the thread, return it as a tag that is present at
							// the end of the thread.
							if (!foundTags.Contains(id))
							{
								foundTag = true;
								yield return id;
							}

							// Remember that we've seen this tag
							foundTags.Add(id);
						}
						foreach (var id in comment.TagsRemovedIds)
						{
							// Mark this tag as one we have seen. If we had wanted to return it now, we
							// would have done so already, because we're going backwards through the thread.
							foundTags.Add(id);
						}
					}

					// No tags were found, so we did not return any. Return the default one
					// instead.
					if (!foundTag)
					{
						yield return CommentTag.toDoTagId;
					}
				}
			}
		}

		public bool IsTaggedWith(CommentTag tag)
		{
			// Crawl thread backwards, to find the last time we refer to this tag.
			for (var index = Comments.Count - 1; index >= 0; index--)
			{
				var comment = Comments[index];

				if (comment.TagsAddedIds.Any(id => id == tag.Id))
					return true;

				if (comment.TagsRemovedIds.Any(id => id == tag.Id))
					return false;
			}

			// This tag was never mentioned.
			return false;
		}
	}

	#endregion
}
