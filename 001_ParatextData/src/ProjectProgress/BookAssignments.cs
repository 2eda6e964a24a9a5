using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SIL.Scripture;
using PtxUtils;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Holds assignment data for a book
	/// </summary>
	public sealed class BookAssignments
	{
		/// <summary>
		/// The id of the book (used for XML serialization)
		/// </summary>
		[XmlAttribute("book")]
		public string BookIdInternal
		{
			get
			{
				// Non-positive book numbers serialize as "ZZZ" so an unset book still writes a
				// valid attribute.
				return BookNum <= 0 ? "ZZZ" : Canon.BookNumberToId(BookNum);
			}
			set
			{
				// "ZZZ" maps back to -1, matching the getter's handling of non-positive numbers.
				BookNum = value == "ZZZ" ? -1 : Canon.BookIdToNumber(value, true);
			}
		}

		/// <summary>
		/// The book number
		/// </summary>
		[XmlIgnore]
		public int BookNum { get; set; }

		/// <summary>
		/// The list of chapter assignments
		/// </summary>
		[XmlElement("Assignment")]
		public List<ChapterAssignment> ChapterAssignments = new List<ChapterAssignment>();

		/// <summary>
		/// Parameterless constructor for XmlSerializer
		/// </summary>
		public BookAssignments()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public BookAssignments(int bookNum)
		{
			BookNum = bookNum;
		}

		/// <summary>
		/// Used when comparing two BookAssignments
		/// </summary>
		public override bool Equals(object obj)
		{
			// Chapter assignments compare as sets, so order in the list does not matter.
			return obj is BookAssignments a  &&
					BookNum == a.BookNum &&
					ListUtils.KeyedSetsEqual(ChapterAssignments, a.ChapterAssignments);
		}

		/// <summary>
		/// Used when comparing two BookAssignments
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes only on the book number, which Equals also requires to match.
			return BookNum;
		}

		/// <summary>
		/// Returns the book id
		/// </summary>
		public override string ToString()
		{
			return BookIdInternal;
		}

		/// <summary>
		/// Adds or replaces a chapter assignment for a user with the specified number of chapters
		/// </summary>
		public void SetChapterAssignment(string userName, int numOfChapters)
		{
			// Removing and re-adding moves the user's assignment to the end of the list.
			ChapterAssignment userAssignment = ChapterAssignments.FirstOrDefault(ca => ca.ParatextUser == userName);
			if (userAssignment != null)
				ChapterAssignments.Remove(userAssignment);
			ChapterAssignments.Add(new ChapterAssignment(userName, numOfChapters));
		}

		/// <summary>
		/// Adds or replaces a chapter assignment for a user with the specified chapters
		/// </summary>
		public void SetChapterAssignment(string userName, List<int> chapters)
		{
			ChapterAssignment userAssignment = ChapterAssignments.FirstOrDefault(ca => ca.ParatextUser == userName);
			if (userAssignment != null)
				userAssignment.Chapters = chapters;
			else
				ChapterAssignments.Add(new ChapterAssignment(userName, chapters));
		}

		/// <summary>
		/// Used in the assignment sheet to combine assignments for chapters
		/// </summary>
		public void UpdateOrCreateAssignment(string userName, List<int> chapters)
		{
			ChapterAssignment userAssignment = ChapterAssignments.FirstOrDefault(ca => ca.ParatextUser == userName);
			// Merges with existing chapters; the Chapters setter removes duplicates and sorts.
			if (userAssignment != null)
				userAssignment.Chapters = chapters.Union(userAssignment.Chapters).ToList();
			else
				ChapterAssignments.Add(new ChapterAssignment(userName, chapters));
		}
	}
}
