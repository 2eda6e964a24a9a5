using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A book, or some of its chapters, within a translation priority.
	/// </summary>
	public class BookPriority
	{
		/// <summary>For serialization.</summary>
		private BookPriority()
		{
		}

		/// <summary>
		/// Creates an entry for the whole book.
		/// </summary>
		public BookPriority(string bookId)
		{
			BookId = bookId;
		}

		/// <summary>Book id, e.g. "GEN".</summary>
		[XmlAttribute("book")]
		public string BookId { get; set; }

		/// <summary>Book number.</summary>
		[XmlIgnore]
		public int BookNum => Canon.BookIdToNumber(BookId);

		/// <summary>
		/// Selected chapters as ranges, e.g. "1-3,5"; null or empty means the whole book.
		/// </summary>
		[XmlAttribute("chapters")]
		public string SelectedChapters { get; set; }

		/// <summary>True when the whole book is selected.</summary>
		public bool AllChaptersSelected => string.IsNullOrEmpty(SelectedChapters);

		/// <summary>
		/// True when the selection is one run of chapters, given as first and last.
		/// </summary>
		public bool IsChapterRange(out int firstChapter, out int lastChapter)
		{
			firstChapter = lastChapter = 0;
			if (AllChaptersSelected || SelectedChapters.Contains(','))
				return false;
			string[] parts = SelectedChapters.Split('-');
			return int.TryParse(parts[0], out firstChapter) &&
				int.TryParse(parts[parts.Length - 1], out lastChapter);
		}

		/// <summary>
		/// Numbers of the selected chapters; for the whole book, chapters 1 to lastChapter (none
		/// when it is not given).
		/// </summary>
		public List<int> GetChapterList(int lastChapter = -1)
		{
			if (AllChaptersSelected)
				return Enumerable.Range(1, System.Math.Max(lastChapter, 0)).ToList();
			return ListUtils.ParseIntegerList(SelectedChapters);
		}

		/// <summary>
		/// Takes the given chapters (e.g. "2-3") out of the selection; a whole book is first taken as
		/// chapters 1 to lastChapter. Leaves "" when no chapter remains.
		/// </summary>
		public void RemoveChapters(string chapters, int lastChapter)
		{
			List<int> removed = ListUtils.ParseIntegerList(chapters);
			SelectedChapters = GetChapterList(lastChapter).Where(c => !removed.Contains(c))
				.CreateRangeString(c => c.ToString());
		}

		/// <summary>
		/// The book id followed by the selected chapters, e.g. "GEN 1-3,5".
		/// </summary>
		public override string ToString()
		{
			return AllChaptersSelected ? BookId : BookId + " " + SelectedChapters;
		}
	}
}
