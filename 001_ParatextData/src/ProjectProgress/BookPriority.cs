using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A book, or some of its chapters, within a translation priority.
	/// </summary>
	public class BookPriority
	{
		/// <summary>
		/// Creates an entry for the whole book.
		/// </summary>
		public BookPriority(string bookId)
		{
			BookId = bookId;
		}

		/// <summary>Book id, e.g. "GEN".</summary>
		public string BookId { get; }

		/// <summary>Book number.</summary>
		public int BookNum => Canon.BookIdToNumber(BookId);

		/// <summary>
		/// Selected chapters as ranges, e.g. "1-3,5"; null or empty means the whole book.
		/// </summary>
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
		/// Numbers of the selected chapters; for the whole book, chapters 1 to lastChapter.
		/// </summary>
		public List<int> GetChapterList(int lastChapter)
		{
			if (AllChaptersSelected)
				return Enumerable.Range(1, lastChapter).ToList();
			var chapters = new List<int>();
			foreach (string range in SelectedChapters.Split(','))
			{
				string[] parts = range.Split('-');
				int first = int.Parse(parts[0]);
				chapters.AddRange(Enumerable.Range(first, int.Parse(parts[parts.Length - 1]) - first + 1));
			}
			return chapters;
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
