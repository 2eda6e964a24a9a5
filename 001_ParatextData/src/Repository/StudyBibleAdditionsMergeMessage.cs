using System.Xml;
using Paratext.Data.ProjectComments;
using Paratext.Data.StudyBible;
using Paratext.Data.Users;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// A conflict met while merging the Study Bible additions of two users: both changed one
	/// addition (or one changed what the other deleted, or their additions overlap), or both
	/// deleted one addition.
	/// </summary>
	public class StudyBibleAdditionsMergeMessage : MergeMessage
	{
		/// <summary>My addition (null when I deleted it).</summary>
		public UsfmModify Mine;

		/// <summary>Their addition (null when they deleted it).</summary>
		public UsfmModify Theirs;

		/// <summary>Whether my addition was kept.</summary>
		public bool PropagateMine;

		/// <summary>Whether the additions overlap rather than being one addition changed twice.</summary>
		public bool Complex;

		/// <summary>An addition both users deleted (no conflict).</summary>
		public UsfmModify Deleted;

		/// <summary>
		/// For the XML serializer.
		/// </summary>
		public StudyBibleAdditionsMergeMessage()
		{
		}

		/// <summary>
		/// A conflict between my and their addition; the one of propagateMine was kept.
		/// </summary>
		public StudyBibleAdditionsMergeMessage(UsfmModify mine, UsfmModify theirs, bool propagateMine, bool complex)
		{
			Mine = mine;
			Theirs = theirs;
			PropagateMine = propagateMine;
			Complex = complex;
		}

		/// <summary>
		/// An addition both users deleted.
		/// </summary>
		public StudyBibleAdditionsMergeMessage(UsfmModify deleted)
		{
			Deleted = deleted;
		}

		/// <summary>
		/// The conflict note for this message, by the given user, on the verse of the addition
		/// kept; null when nothing conflicts (an addition both deleted).
		/// </summary>
		public Comment GetComment(IProjectFileMergeData mergeData, ParatextUser user)
		{
			if (Deleted != null)
				return null;
			UsfmModify kept = PropagateMine ? Mine : Theirs;
			UsfmModify lost = PropagateMine ? Theirs : Mine;
			string keptBy = PropagateMine ? mergeData.MyName : mergeData.TheirName;

			var doc = new XmlDocument();
			XmlElement contents = doc.CreateElement("Contents");
			contents.InnerText = lost == null
				? "A Study Bible addition was deleted by one user and changed by " + keptBy + "; the change was kept."
				: "Two users made conflicting changes to a Study Bible addition; the change of " + keptBy + " was kept.";
			doc.AppendChild(contents);

			var note = new Comment(user);
			note.VerseRefStr = (kept ?? lost).Attachment.GetVerseRef(mergeData.Mine.ScrText).ToString();
			note.Status = NoteStatus.Todo;
			note.Type = NoteType.Conflict;
			note.ConflictType = Complex ? NoteConflictType.StudyBibleOverlappingChanges : NoteConflictType.StudyBibleChangeConflict;
			note.Contents = contents;
			note.ContentsUsfmModify = lost;
			note.AcceptedUsfmModify = kept;
			return note;
		}
	}
}
