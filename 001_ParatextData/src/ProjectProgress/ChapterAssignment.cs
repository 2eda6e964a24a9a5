using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using PtxUtils;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Stores chapter assignment data (used in book assignments)
	/// </summary>
	public class ChapterAssignment : ICloneable, IComparable<ChapterAssignment>
	{
		private string chaptersStr;
		private List<int> chapters = new List<int>();

		/// <summary>
		/// Parameterless constructor for XML serialization
		/// </summary>
		public ChapterAssignment()
		{
		}

		/// <summary>
		/// Constructor with user and number of chapters (chapter list is created starting at 1)
		/// </summary>
		public ChapterAssignment(string user, int numChapters = 0)
		{
			if (user == null)
				throw new ArgumentNullException("user");

			ParatextUser = user;
			// Zero or negative counts leave the chapter list empty; 1 gives "1" and 5 gives "1-5".
			if (numChapters > 0)
				ChaptersStr = numChapters == 1
					? numChapters.ToString()
					: string.Format("1-{0}", numChapters);
		}

		/// <summary>
		/// Constructor with user and a chapter string
		/// </summary>
		public ChapterAssignment(string user, string chapterStr)
		{
			if (user == null)
				throw new ArgumentNullException("user");

			ParatextUser = user;
			ChaptersStr = chapterStr;
		}

		/// <summary>
		/// Constructor with user and a list of chapters
		/// </summary>
		public ChapterAssignment(string user, List<int> chapters)
		{
			ParatextUser = user;
			Chapters = chapters;
		}

		/// <summary>
		/// Constructor with user and a list of chapters
		/// </summary>
		public ChapterAssignment(string user, params int[] chapters) : this(user, (IEnumerable<int>)chapters)
		{
		}

		/// <summary>
		/// Constructor with user and an enumerable sequence of chapters
		/// </summary>
		public ChapterAssignment(string user, IEnumerable<int> chapters)
		{
			ParatextUser = user;
			Chapters = chapters.ToList();
		}

		/// <summary>
		/// Text of the Paratext user
		/// </summary>
		[XmlAttribute("user")]
		public string ParatextUser;

		/// <summary>
		/// The chapters in string form
		/// </summary>
		[XmlAttribute("chapters")]
		public string ChaptersStr
		{
			get
			{
				return chaptersStr;
			}
			set
			{
				chaptersStr = value;
				// Setting the string reparses the list, keeping both forms in step.
				chapters = !string.IsNullOrEmpty(value) ? ListUtils.ParseIntegerList(value) : new List<int>();
			}
		}

		/// <summary>
		/// Returns or sets the list of chapters
		/// </summary>
		[XmlIgnore]
		public List<int> Chapters
		{
			get
			{
				return chapters;
			}
			// Copies into the existing list, so a caller's list is never aliased; sorting and
			// de-duplicating keep ChaptersStr canonical, e.g. {3,1,2,3} gives "1-3".
			set
			{
				var newChapters = value.Distinct().ToList();
				chapters.Clear();
				foreach (var c in newChapters)
					chapters.Add(c);

				chapters.Sort();
				chaptersStr = ListUtils.CreateRangeString(chapters, c => c.ToString());
			}
		}

		/// <summary>
		/// Used by the assignment sheet to indicate if there are missing chapters
		/// </summary>
		public ChapterAssignment GetMissingChapters(ChapterAssignment chapterSubset)
		{
			var chapterCompare = new List<int>();
			if (chapterSubset != null)
			{
				chapterCompare.AddRange(chapterSubset.Chapters);
				// BinarySearch below needs a sorted list.
				chapterCompare.Sort();
			}

			var missingChapters = new List<int>();
			foreach (var chapter in Chapters)
			{
				if (chapterCompare.BinarySearch(chapter) < 0)
					missingChapters.Add(chapter);
			}
			// The result carries the subset's user, or an empty name when no subset was given.
			return new ChapterAssignment(chapterSubset?.ParatextUser ?? string.Empty) { Chapters = missingChapters };
		}

		/// <summary>
		/// CompareTo method using the first chapter (used for assignment sheets)
		/// </summary>
		public int CompareTo(ChapterAssignment other)
		{
			// An empty chapter list counts as chapter 0 and sorts first.
			return (Chapters.FirstOrDefault() - other.Chapters.FirstOrDefault());
		}

		/// <summary>
		/// Returns a string representation of the object
		/// </summary>
		public override string ToString()
		{
			return ParatextUser + ": " + ChaptersStr;
		}

		/// <summary>
		/// Used when comparing two ChapterAssignments
		/// </summary>
		public override bool Equals(object obj)
		{
			var ca = obj as ChapterAssignment;
			if (ca == null)
				return false;
			// Comparing the strings works because the Chapters setter keeps them canonical; text
			// set directly through ChaptersStr is compared as written.
			return ParatextUser == ca.ParatextUser &&
					ChaptersStr == ca.ChaptersStr;
		}

		/// <summary>
		/// Used when comparing two ChapterAssignments
		/// </summary>
		public override int GetHashCode()
		{
			// Only the user is hashed, so assignments that differ in chapters can still be
			// equal-hash.
			if (ParatextUser == null)
				return 0;
			return ParatextUser.GetHashCode();
		}

		/// <summary>
		/// Returns a clone of the object
		/// </summary>
		public object Clone()
		{
			// Copying ChaptersStr reparses it, giving the clone its own chapter list.
			return new ChapterAssignment
			{
				ParatextUser = ParatextUser,
				ChaptersStr = ChaptersStr
			};
		}
	}
}
