using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;
using System.Xml.Serialization;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Provides various pieces of data that are common to all task types.
	/// </summary>
	public abstract class TaskBase
	{
		#region Member data
		/// <summary>Holds the custom configuration for all tasks that require it.</summary>
		[XmlElement("Field")]
		public List<TaskField> Fields = new List<TaskField>();

		/// <summary>
		/// Gets or sets the kinds of editing required when doing this task.
		/// </summary>
		[XmlElement("EditingRequired")]
		public List<EditingRequiredItem> EditingRequiredList = new List<EditingRequiredItem>();

		/// <summary>
		/// User assignments for this task.
		/// </summary>
		[XmlElement("Assignments")]
		public List<BookAssignments> BookAssignments = new List<BookAssignments>();
		#endregion

		/// <summary>
		/// Gets or sets the task's ID.
		/// </summary>
		[XmlAttribute("id")]
		public string Id { get; set; }

		/// <summary>
		/// Gets or sets the task type.
		/// </summary>
		public Enum<TaskType> Type { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether assigning users to do this task automatically grants them edit 
		/// rights.
		/// </summary>
		public bool AutoGrantEditRights { get; set; }

		/// <summary>Gets or sets the internet URL for help on this task</summary>
		public string HelpLink { get; set; }

		/// <summary>
		/// Gets or sets the name of the WindowCollection that should be opened when this task is opened.  Can be null.
		/// </summary>
		public string WindowCollection { get; set; }

		/// <summary>
		/// Checks whether this task has fields with values that break compatibility with previous 
		/// Paratext versions.
		/// </summary>
		[XmlIgnore]
		public virtual bool IsUnrecognized => Fields.Any(f => f.BreaksCompatibilityWithPreviousVersion);

		/// <summary>Checks whether any books or chapters have been assigned.</summary>
		[XmlIgnore]
		public bool HasAssignments => BookAssignments.Any(book => book.ChapterAssignments.Count > 0);

		/// <summary>
		/// This is a deep, order-insensitive comparison typically used when doing round-trip tests.
		/// </summary>
		public virtual bool DeepEquals(TaskBase other)
		{
			// Assignments and fields are compared by key regardless of order, and the editing
			// items by count plus membership, so the same items in a different order still compare
			// equal.
			return Id == other.Id
				&& Type == other.Type
				&& EditingRequiredList.Count == other.EditingRequiredList.Count
				&& EditingRequiredList.TrueForAll(eri => other.EditingRequiredList.Contains(eri))
				&& BookAssignments.KeyedSetsEqual(other.BookAssignments)
				&& AutoGrantEditRights == other.AutoGrantEditRights
				&& HelpLink == other.HelpLink
				&& WindowCollection == other.WindowCollection
				&& Fields.KeyedSetsEqual(other.Fields);
		}

		/// <summary>
		/// Creates BookAssignments for the given book unless they already exist, then returns a (possibly new) 
		/// BookAssignments.
		/// </summary>
		public BookAssignments GetOrCreateBookAssignments(int bookNum)
		{
			// Project-wide tasks keep a single entry under book number -1, so every book number
			// maps to that same entry.
			if (Type == TaskType.ManualByProject)
				bookNum = -1;

			// Looking up first keeps at most one BookAssignments per book; calling this twice adds
			// only one entry.
			var bookAssignments = GetBookAssignments(bookNum);
			if (bookAssignments == null)
			{
				bookAssignments = new BookAssignments(bookNum);
				BookAssignments.Add(bookAssignments);
			}
			return bookAssignments;
		}

		/// <summary>
		/// Returns the BookAssignments for the book specified in the given BookPriority, limited to its selected
		/// chapters (for tasks that are assigned by chapters); returns null if there are none.
		/// </summary>
		public BookAssignments GetBookAssignments(BookPriority bookPortion)
		{
			// Whole-book selections and tasks not assigned by chapters return the stored object
			// itself, so changes to the result change the task.
			var bookAssignment = GetBookAssignments(bookPortion.BookNum);
			if (bookAssignment == null || bookPortion.AllChaptersSelected || !Type.AssignedByChapters())
				return bookAssignment;
			else
			{
				// The result is a new object built from the chapters shared with the selection, so
				// editing it does not touch the stored assignments.
				List<int> selectedChapters = bookPortion.GetChapterList();
				BookAssignments selectedAssignments = new BookAssignments(bookAssignment.BookNum);
				IEnumerable<ChapterAssignment> assignments = bookAssignment.ChapterAssignments;
				foreach (ChapterAssignment assignment in assignments ??
					Enumerable.Empty<ChapterAssignment>())
				{
					List<int> commonChapters =
						assignment.Chapters.Intersect(selectedChapters).ToList();
					if (commonChapters.Count > 0)
						selectedAssignments.ChapterAssignments.Add(new ChapterAssignment(
							assignment.ParatextUser, commonChapters));
				}
				// Returns null rather than an empty object when no assigned chapter falls inside
				// the selection.
				return selectedAssignments.ChapterAssignments.Count > 0
					? selectedAssignments
					: null;
			}
		}

		/// <summary>
		/// Returns the BookAssignments that correspond to the given book number, or null if there isn't any.
		/// </summary>
		public BookAssignments GetBookAssignments(int bookNum)
		{
			if (Type == TaskType.ManualByProject)
				bookNum = -1;

			return BookAssignments.FirstOrDefault(b => b.BookNum == bookNum);
		}

		/// <summary>
		/// Checks whether the specified user is assigned to do this task in the specified portion (a whole book or
		/// chapter).
		/// </summary>
		public bool IsUserAssigned(int bookNum, int chapterNum, string userName, int chaptersInBook)
		{
			// A null or empty name is never treated as assigned here, even though
			// GetChapterAssignment would return the unassigned chapters for it.
			if (string.IsNullOrEmpty(userName))
				return false;
			ChapterAssignment assignment = GetChapterAssignment(bookNum, userName, chaptersInBook);
			if (assignment == null)
				return false;
			// A chapter number of zero or less asks about the whole book, so any assignment held
			// by the user counts.
			if (chapterNum <= 0)
				return assignment.ParatextUser == userName;
			// Only ManualByChapter may be asked about a single chapter; every other type throws,
			// including other chapter-assigned types.
			if (Type != TaskType.ManualByChapter)
				throw new ArgumentException("Chapter specified for non-chapter task: " + chapterNum);
			return assignment.Chapters.Contains(chapterNum);
		}

		/// <summary>
		/// Returns the ChapterAssignment (or null) that represents all or some of the chapters assigned in the given
		/// portion (which refers to a whole book if AllChaptersSelected is true).  The ChapterAssignment may include
		/// chapters not selected in the given portion if chaptersInBook is provided.
		/// </summary>
		public ChapterAssignment GetChapterAssignment(BookPriority bookPortion, string userName,
			int chaptersInBook)
		{
			var fullAssignment = GetChapterAssignment(
				bookPortion.BookNum, userName, chaptersInBook);
			if (fullAssignment == null || bookPortion.AllChaptersSelected)
				return fullAssignment;
			// For tasks assigned by whole book, the user holds every selected chapter, so the
			// selection itself is returned as the chapter list.
			if (!Type.AssignedByChapters())
				return new ChapterAssignment(fullAssignment.ParatextUser,
					bookPortion.GetChapterList());
			// Passing chaptersInBook lets the selection list be sized to the book, and only
			// chapters the user also holds are kept.
			List<int> commonChapters = bookPortion.GetChapterList(chaptersInBook)
				.Intersect(fullAssignment.Chapters).ToList();
			return commonChapters.Count > 0 ?
				new ChapterAssignment(fullAssignment.ParatextUser, commonChapters) :
				null;
		}

		/// <summary>
		/// Returns the ChapterAssignment for the given user name and/or chapter number, or null if the user name 
		/// doesn't exist in the list.  If chaptersInBook is provided, non-assignments will also be included.
		/// </summary>
		public ChapterAssignment GetChapterAssignment(
			int bookNum, string userName, int chaptersInBook, bool emptyUserIsUnassigned = true)
		{
			if (Type == TaskType.ManualByProject)
				bookNum = -1;

			// This creates and stores an empty BookAssignments when none exists, so even a read
			// leaves an entry behind.
			var bookAssignments = GetOrCreateBookAssignments(bookNum);
			if (string.IsNullOrEmpty(userName))
			{
				// Empty string username means create a "fake" assignment to represent those chapters not taken yet.
				if (!emptyUserIsUnassigned || bookAssignments.ChapterAssignments.Count == 0)
				{
					// With no assignments at all, or when emptyUserIsUnassigned is false, every
					// chapter from 1 to chaptersInBook is reported as unassigned.
					return new ChapterAssignment("", chaptersInBook);
				}
				
				// Calculate a list of unassigned chapters
				var assignedChapters = new HashSet<int>();
				foreach (var assignment in bookAssignments.ChapterAssignments)
					foreach (int chapter in assignment.Chapters)
						assignedChapters.Add(chapter);
				var unassignedChapters = new List<int>();
				// Chapters run from 1 to chaptersInBook; for example, 5 chapters with 2 and 4
				// taken gives 1, 3 and 5.
				for (int i = 1; i <= chaptersInBook; i++)
					if (!assignedChapters.Contains(i))
						unassignedChapters.Add(i);
				return new ChapterAssignment("", unassignedChapters);
			}
			return bookAssignments.ChapterAssignments.FirstOrDefault(c => c.ParatextUser == userName);
		}

		/// <summary>
		/// Assigns the same number (as close as possible) or a proportionate number of chapters of the source book
		/// to the destination book.
		/// </summary>
		public virtual void CopyAssignments(
			int sourceBookNum, int destBookNum, ScrVers versification,
			bool overwriteAssignments, List<int> selectedChapters = null)
		{
			var sourceAssignments = GetBookAssignments(sourceBookNum);
			var destAssignments = GetOrCreateBookAssignments(destBookNum);
			if (overwriteAssignments)
			{
				// With no selection, overwriting clears every destination assignment; with a
				// selection, only the selected chapters are taken away.
				if (selectedChapters == null)
					destAssignments.ChapterAssignments.Clear();
				else
				{
					var emptyAssignments = new List<ChapterAssignment>();
					foreach (var assignment in destAssignments.ChapterAssignments.Where(ca =>
						ca.Chapters.Intersect(selectedChapters).Any()))
					{
						var remainingChapters =
							assignment.Chapters.Except(selectedChapters).ToList();
						if (remainingChapters.Count > 0)
							assignment.Chapters = remainingChapters;
						else
							emptyAssignments.Add(assignment);
					}
					// Removal waits until after the loop so the list is not changed while it is
					// being walked.
					destAssignments.ChapterAssignments.RemoveAll(ca => emptyAssignments.Contains(ca));
				}
			}

			// A source book with no assignments entry has nothing to copy, like an empty one.
			if (sourceAssignments == null)
				return;
			// By this point the source book has an assignments entry.
			int assignedChaptersInSource = sourceAssignments.ChapterAssignments.Sum(a => a.Chapters.Count);
			// A null user name asks for the chapters in the destination that nobody holds yet, so
			// existing assignments are kept.
			List<int> chaptersToAssignInDest = GetChapterAssignment(
				destBookNum, null, versification.GetLastChapter(destBookNum)).Chapters;
			if (selectedChapters != null)
			{
				chaptersToAssignInDest = chaptersToAssignInDest.Intersect(selectedChapters).ToList();
				if (chaptersToAssignInDest.Count == 0)
					return;
			}
			// The source's assigned share is scaled to the free destination chapters. For example,
			// 10 of 20 source chapters assigned with 8 free gives round(0.5*8) = 4.
			int chaptersToAssign = (int)Math.Round(((double)assignedChaptersInSource / versification.GetLastChapter(sourceBookNum)) *
				chaptersToAssignInDest.Count);
			chaptersToAssignInDest = chaptersToAssignInDest.Take(chaptersToAssign).ToList();
			// Users with the fewest chapters are served first, and each one's share is taken from
			// what is still left.
			foreach (ChapterAssignment assignment in
				sourceAssignments.ChapterAssignments.OrderBy(a => a.Chapters.Count))
			{
				// Each share is the user's part of the remaining source total times the chapters
				// left. For example, 3 of 10 with 4 left gives round(1.2) = 1.
				int chaptersForUser = (int)Math.Round(
					((double)assignment.Chapters.Count / assignedChaptersInSource) * chaptersToAssignInDest.Count);
				// A user whose share rounds to zero gets nothing here, and the source total is not
				// reduced for that user.
				if (chaptersForUser == 0)
					continue;
				var newAssignment = destAssignments.ChapterAssignments.FirstOrDefault(
					c => c.ParatextUser == assignment.ParatextUser);
				if (newAssignment == null)
				{
					newAssignment = new ChapterAssignment(assignment.ParatextUser, 0);
					destAssignments.ChapterAssignments.Add(newAssignment);
				}
				// Union keeps any chapters the user already had and drops duplicates.
				newAssignment.Chapters = newAssignment.Chapters.Union(chaptersToAssignInDest.Take(chaptersForUser)).ToList();
				chaptersToAssignInDest = chaptersToAssignInDest.Skip(chaptersForUser).ToList();
				// Removing the served user's count lets the last user take whatever remains,
				// despite rounding.
				assignedChaptersInSource -= assignment.Chapters.Count;
			}
		}

		/// <summary>
		/// Removes the assignment of chapters to the specified user for this task in the specified book.
		/// </summary>
		public void RemoveChapterAssignment(int bookNum, string userName)
		{
			if (Type == TaskType.ManualByProject)
				bookNum = -1;

			BookAssignments book = GetBookAssignments(bookNum);
			if (book == null)
				return;
			book.ChapterAssignments.RemoveAll(c => c.ParatextUser == userName);
		}

		/// <summary>
		/// Removes the assignment of chapters to the specified user for this task in the specified portion of a book.
		/// </summary>
		public void RemoveChapterAssignment(BookPriority portion, string userName)
		{
			// Whole-book selections and tasks not assigned by chapters remove the user's whole
			// assignment for the book.
			if (portion.AllChaptersSelected || !Type.AssignedByChapters())
			{
				RemoveChapterAssignment(portion.BookNum, userName);
				return;
			}

			BookAssignments book = GetBookAssignments(portion.BookNum);
			ChapterAssignment assignment = book?.ChapterAssignments.Find(ca => ca.ParatextUser == userName);
			if (assignment == null)
				return;
			// Only chapters outside the selection stay; if none remain, the user's entry is
			// removed instead of being left empty.
			List<int> remainingChapters = assignment.Chapters.Except(portion.GetChapterList()).ToList();
			if (remainingChapters.Count == 0)
				book.ChapterAssignments.RemoveAll(c => c.ParatextUser == userName);
			else
				assignment.Chapters = remainingChapters;
		}

		/// <summary>
		/// Assigns the specified chapters within the given portion of a book to a specified user, leaving out any non-
		/// selected chapters.
		/// </summary>
		public void UpdateChaptersInPortion(
			BookPriority portion, string userName, List<int> assignedInPortion)
		{
			var bookAssignments = GetOrCreateBookAssignments(portion.BookNum);
			ChapterAssignment assignment = bookAssignments.ChapterAssignments.Find(
				ca => ca.ParatextUser == userName);
			// With no earlier assignment, or a whole-book selection, the given list replaces
			// whatever the user had.
			if (assignment == null || portion.AllChaptersSelected)
				bookAssignments.SetChapterAssignment(userName, assignedInPortion);
			else
			{
				// Chapters outside the portion are kept and the portion's chapters are replaced by
				// assignedInPortion; the order is not sorted.
				var allAssignedChapters =
					new List<int>(assignment.Chapters.Except(portion.GetChapterList()));
				allAssignedChapters.AddRange(assignedInPortion);
				assignment.Chapters = allAssignedChapters;
			}
		}
	}
}
