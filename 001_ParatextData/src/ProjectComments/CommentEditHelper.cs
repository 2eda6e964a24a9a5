using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml;
using NetLoc;
using PtxUtils;
using SIL.Scripture;
using SIL.Xml;
using Paratext.Data.StudyBible;
using Paratext.Data.UsfmDiff;
using Paratext.Data.Users;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// This class contains methods that could normally just sit in the specific classes that
	/// use them (CommentDialog, GlobalNotesResolutionDlg, etc) but were put here so they can be
	/// used by us for testing purposes.
	/// </summary>
	public static class CommentEditHelper
	{
		private static readonly string[] xpathsToSearch = { "p/language/p", "p/language", "language/p", "language" };
		internal const string gnrEditorUserName = "Global Notes Editor";

		/// <summary>
		/// Tag id that marks a note as a spelling query
		/// </summary>
		private const int spellingTagId = -2;

		/// <summary>
		/// Finds the merged USFM from the given thread, as computed earlier by DiffSAX, while ignoring
		/// whitespace and some some punctuation-related nonchanging scenarios
		/// </summary>
		/// <returns>Null if no difference was computed earlier, otherwise the merged USFM</returns>
		[ExcludeFromCodeCoverage]
		public static string GetMergedUsfm(CommentThread thread)
		{
			// Study Bible addition projects resolve conflicts through UsfmModify objects, not
			// verse text, so no merged USFM is built for them.
			if (thread.ScrText.Settings.IsStudyBibleAdditions)
				return null;
			VerseRef vref = thread.VerseRef;
			if (vref.IsDefault)
				return null;
			VerseRef vrefChange = thread.VerseRef;
			ScrText scrChange = thread.ScrText;
			// Both diffs start from the same original text, so their tokens line up and can be
			// walked in step.
			string contentsVerseUsfmText = GetDiffVerseUsfm(thread.Comments[0].Contents, false);
			string changedContentsVerseUsfmText = GetDiffVerseUsfm(thread.Comments[0].Contents, true);
			string changedAcceptedVerseUsfmText = GetDiffVerseUsfm(thread.Comments[0].AcceptedChangeXml, true);
			List<DiffToken> contentsTokens = DiffToken.DiffUsfm(
				scrChange.ScrStylesheet(vrefChange.BookNum), scrChange, vrefChange,
				contentsVerseUsfmText, changedContentsVerseUsfmText, false, false);
			List<DiffToken> acceptedTokens = DiffToken.DiffUsfm(
				scrChange.ScrStylesheet(vrefChange.BookNum), scrChange, vrefChange,
				contentsVerseUsfmText, changedAcceptedVerseUsfmText, false, false);
			int iContents = 0;
			int iAccepted = 0;
			StringBuilder sb = new StringBuilder();
			// Walks both token lists in step: where the accepted and the new text change the same
			// span differently, the merge gives up and returns null.
			while (iContents < contentsTokens.Count && iAccepted < acceptedTokens.Count)
			{
				DiffToken contentsToken = contentsTokens[iContents];
				DiffToken acceptedToken = acceptedTokens[iAccepted];
				if (contentsToken.Op == DiffTokenOps.Equal)
				{
					// Both sides keep this token, so it is copied once.
					if (acceptedToken.Op == DiffTokenOps.Equal)
					{
						sb.Append(contentsToken.ToUsfm(true, true));
						iContents++;
						iAccepted++;
					}
					else if (acceptedToken.Op == DiffTokenOps.Remove)
					{
						iContents++;
						iAccepted++;
					}
					else if (acceptedToken.Op == DiffTokenOps.Add)
					{
						sb.Append(acceptedToken.ToUsfm(true, true));
						iAccepted++;
					}
				}
				else if (contentsToken.Op == DiffTokenOps.Remove)
				{
					// Removed on the note side; it stays out whether or not the accepted side also
					// removed it.
					if (acceptedToken.Op == DiffTokenOps.Equal ||
						acceptedToken.Op == DiffTokenOps.Remove)
					{
						iContents++;
						iAccepted++;
					}
					else if (acceptedToken.Op == DiffTokenOps.Add)
					{
						// A mismatch.
						return null;
					}
				}
				else if (contentsToken.Op == DiffTokenOps.Add)
				{
					// Only the note side adds here, so the accepted token waits for the next pass.
					if (acceptedToken.Op == DiffTokenOps.Equal)
					{
						sb.Append(contentsToken.ToUsfm(true, true));
						iContents++;
					}
					else if (acceptedToken.Op == DiffTokenOps.Add)
					{
						// Both sides add at the same point; only identical text merges, and it is
						// written once.
						if (contentsToken.Text != acceptedToken.Text)
						{
							// A mismatch.
							return null;
						}
						else
						{
							sb.Append(contentsToken.ToUsfm(true, true));
							iContents++;
							iAccepted++;
						}
					}
					else if (acceptedToken.Op == DiffTokenOps.Remove)
					{
						// A mismatch.
						return null;
					}
				}
			}
			// Tokens left on either side after the other list runs out are appended as they stand,
			// accepted first.
			while (iAccepted < acceptedTokens.Count)
			{
				sb.Append(acceptedTokens[iAccepted].ToUsfm(true, true));
				iAccepted++;
			}
			for (; iContents < contentsTokens.Count; ++iContents)
				sb.Append(contentsTokens[iContents].ToUsfm(true, true));
			return sb.ToString();
		}

		/// <summary>
		/// Walks through the Bold elements to build a USFM string
		/// </summary>
		/// <returns>Returns a string representation of the given document as USFM</returns>
		/// <remarks>We are processing XML formatted as HTML rather than with some form of XSL because of the need for
		/// whitespace processing. The HTML text does not preserve whitespace in a way that would lend itself to XSL
		/// processing. We could preserve it as XML, but in that case the UI part of this would probably be very needlessly
		/// complex.</remarks>
		public static string GetDiffVerseUsfm(XmlNode contents, bool getChangedVersion)
		{
			// A null node gives an empty string, so callers can diff against it with no null
			// check.
			if (contents == null)
				return "";

			// Even though the user can choose to accept a change, and the UI reflects the change, the contents remains the original, with the "bold" notes to show what was the change.
			var node = xpathsToSearch
				.Select(contents.SelectSingleNode)
				.FirstOrDefault(n => n != null);
			if (node == null)
				return "";	// Happens in rare circumstances where we are still recording notes before migrating them to global notes.
			StringBuilder sb = new StringBuilder();
			foreach (XmlNode childNode in node.ChildNodes)
			{
				if (childNode is XmlText)
				{
					sb.Append(childNode.InnerText);
				}
				else if (childNode is XmlElement)
				{
					string lcName = childNode.Name.ToLowerInvariant();
					// The changed version keeps bold runs and drops strikethrough; the original
					// keeps strikethrough and drops bold. Plain text goes into both.
					if ((getChangedVersion && lcName == "bold") || (!getChangedVersion && lcName == "strikethrough"))
					{
						sb.Append(childNode.InnerText);
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Save all changes to a note thread, and handle adding the change if necessary
		/// </summary>
		/// <param name="commentThread">The comment thread to edit</param>
		/// <param name="state">The edited state for the thread</param>
		/// <param name="save">Pass false to skip saving the changes to the associated comments manager</param>
		/// <param name="threadChangedToRead">OUT: Whether the thread changed from unread to read in the state or not</param>
		/// <param name="threadReattached">OUT: Whether the thread was reattached or not</param>
		/// <param name="mgr">The comments manager used to make the edit which will be used to save it</param>
		/// <param name="owner">The window that will own any message boxes shown</param>
		/// <returns>
		/// true to close the associated dialog
		/// </returns>
		public static bool SaveEdits(System.ComponentModel.IComponent owner, CommentManager mgr, CommentThread commentThread, ThreadEditState state,
			bool save, out bool threadChangedToRead, out bool threadReattached)
		{
			threadChangedToRead = false;
			threadReattached = false;
			// Users who may not edit still get the read state passed back, and the dialog is told
			// to close.
			if (!AllowEditLast(commentThread.ScrText))
			{
				threadChangedToRead = state.ThreadChangedToRead;
				return true;
			}

			bool continueAsNew = !state.IsEditingLastComment;
			// True only when the thread has a single comment that is being edited, not continued;
			// the multi-text comment for that case is made after the edits below.
			bool isFirstMultiPost = commentThread.Comments.Count == 1 && !continueAsNew;
			if (state.MultiTextNames.Count > 0 && !isFirstMultiPost)
				CommentManager.CreateMultiScrTextComment(commentThread.Comments[0], state.MultiTextNames, false, mgr.ScrText);

			// Without the user entering some text, we will not save the note (check should be in UI code too)
			if (!state.IsBlank)
			{
				// This is used if the user has chosen to save this as new text, and to continue on the same note
				// thread
				if (continueAsNew)
					mgr.AddComment(commentThread.AddNewComment());
				else if (state.ThreadIsNew && state.MultiTextNames.Count == 0)
					mgr.AddComment(commentThread.LastComment);

				Comment comment = commentThread.LastComment;
				// Do a ToLower of the selected text, but by doing this we should only be doing one two
				// dictionary lookups, rather than needing to go through the hash node generation calculation
				// more than once (the ToLower uses a dictionary)
				if (state.ThreadIsNew)
				{
					if (comment.TagsAddedIds.Contains(spellingTagId) ||
						(state.TagsAdded != null && state.TagsAdded.Contains(spellingTagId)))
					{
						comment.Thread = mgr.ScrText.Name + "_" + mgr.ScrText.CharacterCategorizer.ToLower(comment.SelectedText);
					}
				}
				if (state.ConflictResolution == "replaced" ||
					state.ConflictResolution == "merged")
				{
					// Permission is granted just long enough to write the verse; the finally block
					// takes it back even if the write throws.
					bool madeCanEditChange = EnsureCanEditChapter(mgr.ScrText, commentThread.VerseRef);
					try
					{
						if (state.ConflictResolution == "replaced")
							ReplaceAcceptedText(commentThread);
						else
							MergeAcceptedText(commentThread);
					}
					finally
					{
						if (madeCanEditChange)
						{
							mgr.ScrText.Permissions.SetPermission(commentThread.ScrText.User.Name,
								commentThread.VerseRef.BookNum, commentThread.VerseRef.ChapterNum,
								mgr.ScrText.Settings.Versification, PermissionSet.Automatic, false);
						}
					}
				}
				if (!String.IsNullOrEmpty(state.ContentsHtml))
					CommentUtils.SetContentsFromHtml(comment, state.ContentsHtml);
				if (state.Status == NoteStatus.Resolved)
				{
					// If resolving is cancelled, a comment just added is removed again and the
					// dialog stays open.
					if (!CommentUtils.Resolve(commentThread, owner))
					{
						if (continueAsNew || state.ThreadIsNew)
							mgr.RemoveComment(comment);
						return false;
					}
				}
				if (state.NewSelectedText != null)
				{
					comment.Reattached = BuildCommentReattached(state);
					threadReattached = true;
				}
				// Resolved was handled above through CommentUtils.Resolve, and Unspecified means
				// no change, so neither is copied onto the thread.
				if (state.Status != NoteStatus.Resolved && state.Status != NoteStatus.Unspecified)
					commentThread.Status = state.Status;
				if (state.SharedStatus != null)
					commentThread.SharedStatus = state.SharedStatus;
				if (state.AssignedUser != null && !commentThread.IsBTNote && !commentThread.IsSpellingNote)
					commentThread.AssignedUser = state.AssignedUser;
				if (state.TagsAdded != null)
					comment.TagsAddedIds = state.TagsAdded;
				if (state.TagsRemoved != null)
					comment.TagsRemovedIds = state.TagsRemoved;
				if (!String.IsNullOrEmpty(state.LanguageName))
					comment.Language = state.LanguageName;

				ThreadStatus.MarkThreadRead(commentThread);
				// Uses a non-short-circuit &, but both sides are plain bools, so the result is the
				// same as &&.
				if (state.MultiTextNames.Count > 0 & isFirstMultiPost)
					CommentManager.CreateMultiScrTextComment(comment, state.MultiTextNames, true, mgr.ScrText);
				if (save)
					mgr.Save(true);

			}
			else if (state.ThreadChangedToRead)
			{
				threadChangedToRead = true;
			}

			// Runs even when the edit was blank, so sharing a consultant note always makes sure
			// the global notes editor is a project user.
			if (!String.IsNullOrEmpty(commentThread.SharedStatus)
				&& commentThread.ScrText.Settings.TranslationInfo.Type == ProjectType.ConsultantNotes)
			{
				EnsureGCNUserAdded(owner, mgr.ScrText);
			}

			return true;
		}

		public static string BuildCommentReattached(string verseRef, string selectedText, int startPosition, string contextBefore, string contextAfter)
		{
			// Gives verseRef, selected text, start, context before and after joined by
			// fieldSeparator, the five-part form that ReattachedLocation parses back.
			return string.Join(Comment.fieldSeparator.ToString(), verseRef, selectedText, startPosition.ToString(), contextBefore, contextAfter);
		}


		/// <summary>
		/// Get whether or not we allow the edit last note text box to be editable, given
		/// the passed in, and current, text
		/// </summary>
		private static bool AllowEditLast(ScrText scrText)
		{
			// Fix edit last note because if we do open the note to edit and we do have permissio
			// then basicially it creates duplicated notes
			return scrText.Permissions.HaveRoleNotObserver && 
				(!scrText.IsResourceProject || 
				!scrText.Settings.TranslationInfo.Type.IsGlobalNoteType());
		}

		/// <summary>
		/// Ensures we can edit the chapter, setting a permission for the user if necessary to allow
		/// for editing of the verse associated with this thread
		/// </summary>
		/// <returns>True if the permission state of the project was manipulated at all</returns>
		/// <param name="scrText"></param>
		/// <param name="vref"></param>
		private static bool EnsureCanEditChapter(ScrText scrText, VerseRef vref)
		{
			// Returns false when the user can already edit, so the caller never revokes a
			// permission it did not grant.
			if (scrText.Permissions.CanEdit(vref.BookNum, vref.ChapterNum, null, PermissionSet.Merged))
				return false;
			scrText.Permissions.SetPermission(scrText.User.Name, vref.BookNum, vref.ChapterNum,
				scrText.Settings.Versification, PermissionSet.Automatic, true);
			return true;
		}

		/// <summary>
		/// Ensures that the GNR user is on this project
		/// </summary>
		private static void EnsureGCNUserAdded(System.ComponentModel.IComponent owner, ScrText scrText)
		{
			ProjectUser user = scrText.Permissions.GetUser(gnrEditorUserName);
			if (user != null)
			{
				// If they are on the project, but don't have a role, make them a consultant
				if (user.Role != UserRoles.None)
					return;
				scrText.Permissions.ChangeUserRole(gnrEditorUserName, UserRoles.Consultant);
			}
			else
			{
				// No one so far is the admin, so make this user the admin
				if (!scrText.Permissions.HasPermissionsDefined)
					scrText.Permissions.CreateFirstAdminUser();
				scrText.Permissions.CreateUser(gnrEditorUserName, UserRoles.Consultant);
			}
			((ProjectPermissionManager)scrText.Permissions).Save();
			string msg =
				Localizer.Str(
					"CommentEditHelperUI_5",
					"Because you selected this note to be considered for the Global Consultant Notes, the Global Notes Editor has been added as a user to {0}.") +
				"\n\n" +
				Localizer.Str(
					"CommentEditHelperUI_6",
					"Send/Receive {0} to send the selected notes to the Global Notes Editor.") +
				" ";
			Alert.Show(owner, string.Format(msg, scrText.Name), Localizer.Str("CommentEditHelperUI_7", "Paratext"));
		}

		/// <summary>
		/// Replaces the text of a verse (overlapped by selected text) with the text from the conflicted note
		/// </summary>
		private static void ReplaceAcceptedText(CommentThread thread)
		{
			VerseRef vChange = thread.VerseRef;
			ScrText scrChange = thread.ScrText;

			if (scrChange.Settings.IsStudyBibleAdditions)
			{
				// Obtain a lock to change the study bible addition in place of the old one
				WriteLock wlock = scrChange.ObtainLock(vChange.BookNum, vChange.ChapterNum, null, false);
				// If no lock can be had, nothing changes and no resolution action is recorded.
				if (wlock == null)
					return;

				UsfmModify orig = scrChange.StudyBibleOperations.FindById(thread.Comments[0].AcceptedUsfmModify.Guid);
				if (orig == null || orig.Deleted)
				{
					// This addition was deleted, and is no longer an option for replacing, so just release the lock
					wlock.Release();
					return;
				}

				scrChange.StudyBibleOperations.RemoveAddition(orig);
				scrChange.StudyBibleOperations.AddAddition(thread.Comments[0].ContentsUsfmModify.DeepClone(true));
				wlock.ReleaseAndNotify(null);
			}
			else
			{
				string text = scrChange.GetText(vChange, true, true);
				// A verse number of 0 means the note applies from the start of the chapter text.
				// IndexOf on "\v 1" also matches "\v 10", so the first matching marker wins.
				int iLoc = vChange.VerseNum > 0 ? text.IndexOf("\\v " + vChange.Verse, StringComparison.Ordinal) : 0;
				if (iLoc < 0)
				{
					Trace.TraceError("Could not find verse for conflict note: {0} {1}", scrChange.Name, vChange);
					return;
				}
				// The verse runs up to the next \v marker, or to the end of the chapter when there
				// is none.
				int iVerseEnd = text.IndexOf("\\v ", iLoc + 1, StringComparison.Ordinal);
				if (iVerseEnd == -1)
					iVerseEnd = text.Length;
				string mergedText = GetDiffVerseUsfm(thread.Comments[0].Contents, true);
				// Only the verse span is replaced; text before and after it is kept as it was.
				text = text.Substring(0, iLoc) + mergedText + text.Substring(iVerseEnd);
				scrChange.PutText(vChange.BookNum, vChange.ChapterNum, true, text, null);
			}
			thread.LastComment.ConflictResolutionAction = "replaced";
		}

		/// <summary>
		/// Merges the text of a verse (overlapped by selected text) with the text from the conflicted note
		/// </summary>
		private static void MergeAcceptedText(CommentThread thread)
		{
			VerseRef vChange = thread.VerseRef;
			ScrText scrChange = thread.ScrText;
			string text = scrChange.GetText(vChange, true, true);
			int iLoc = vChange.VerseNum > 0 ? text.IndexOf("\\v " + vChange.Verse, StringComparison.Ordinal) : 0;
			if (iLoc < 0)
			{
				Trace.TraceError("Could not find verse for conflict note: {0} {1}", scrChange.Name, vChange);
				return;
			}
			int iVerseEnd = text.IndexOf("\\v ", iLoc + 1, StringComparison.Ordinal);
			if (iVerseEnd == -1)
				iVerseEnd = text.Length;
			// GetMergedUsfm returns null when the texts can't be merged; the verse is then left as
			// it is and no resolution action is recorded.
			string mergedText = GetMergedUsfm(thread);
			if (mergedText == null)
				return;
			text = text.Substring(0, iLoc) + mergedText + text.Substring(iVerseEnd);
			scrChange.PutText(vChange.BookNum, vChange.ChapterNum, true, text, null);
			thread.LastComment.ConflictResolutionAction = "merged";
		}

		private static string BuildCommentReattached(ThreadEditState state)
		{
			return BuildCommentReattached(
				state.NewSelectedText.VerseRef.ToString(),
				state.NewSelectedText.SelectedText,
				state.NewSelectedText.StartPosition,
				state.NewSelectedText.ContextBefore,
				state.NewSelectedText.ContextAfter);
		}
	}
}
