using System;
using System.Collections.Generic;
using PtxUtils;
using System.Linq;

namespace Paratext.Data.ProjectComments
{
	public sealed class ThreadEditState
	{
		private string contentsHtml;

		public ThreadEditState()
		{
			Status = NoteStatus.Unspecified;
			SharedStatus = null;
			MultiTextNames = new List<ScrText>();
		}

		public ThreadEditState(string contents, string assignedUser) : this()
		{
			ContentsHtml = contents;
			AssignedUser = assignedUser;
		}

		public ThreadEditState(ProjectSettingsAccess.ProjectSettings settings, CommentThread thread, Comment comment)
			: this()
		{
			SharedStatus = comment.Shared;
			ContentsHtml = CommentUtils.ConvertContentToHtml(comment.Contents, null, thread, comment, settings, false,
				false, true, true);
			AssignedUser = comment.AssignedUser;
			TagsAdded = comment.TagsAddedIds.ToArray();
			TagsRemoved = comment.TagsRemovedIds.ToArray();
			LanguageName = comment.Language;
			Status = comment.Status;
		}

		public ScriptureSelection NewSelectedText { get; set; }

		public List<ScrText> MultiTextNames { get; set; }

		public string LanguageName { get; set; }

		public string SharedStatus { get; set; }

		public Enum<NoteStatus> Status { get; set; }

		public string ContentsHtml
		{
			get { return contentsHtml; }
			set {
				// Only Unspecified is promoted; a status already chosen is kept, and clearing the
				// contents never reverts it.
				contentsHtml = value;
				// Sets a status for unspecified when the note was previously blank, */
				if (!EmptyContents() && Status == NoteStatus.Unspecified)
					Status = NoteStatus.Todo;
			}
		}

		public string AssignedUser { get; set; }

		public int[] TagsRemoved { get; set; }

		public int[] TagsAdded { get; set; }

		public bool ThreadIsNew { get; set; }

		public bool ThreadChangedToRead { get; set; }

		public bool IsEditingLastComment { get; set; }

		public string ConflictResolution { get; set; }

		public bool IsBlank
		{
			get
			{
				// A new thread is never blank, while LanguageName, MultiTextNames and the read and
				// last-comment flags are not checked.
				return !ThreadIsNew &&
					Status == NoteStatus.Unspecified &&
					AssignedUser == null &&
					SharedStatus == null &&
					NewSelectedText == null &&
					(TagsRemoved == null || TagsRemoved.Length == 0) &&
					(TagsAdded == null || TagsAdded.Length == 0) &&
					ConflictResolution == null &&
					EmptyContents();
			}
		}

		public ThreadEditState Clone()
		{
			// The copy is shallow: the list and tag arrays are shared with this instance.
			return new ThreadEditState() {
				SharedStatus = SharedStatus,
				MultiTextNames = MultiTextNames,
				LanguageName = LanguageName,
				Status = Status,
				ContentsHtml = ContentsHtml,
				AssignedUser = AssignedUser,
				TagsRemoved = TagsRemoved,
				TagsAdded = TagsAdded,
				ThreadIsNew = ThreadIsNew,
				ThreadChangedToRead = ThreadChangedToRead,
				IsEditingLastComment = IsEditingLastComment
			};
		}

		private bool EmptyContents()
		{
			// Whitespace is trimmed first and then U+FEFF, so a space, a U+FEFF and a space counts
			// as empty.
			return ContentsHtml == null || ContentsHtml.Trim().Trim(new[] {'\ufeff'}) == "";
		}
	}
}
