using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data.Terms
{
	/// <summary>
	/// The verses a project has (BBBCCCVVV, in the project's versification), read once from its
	/// books.
	/// </summary>
	public sealed class ProjectReferences
	{
		private readonly HashSet<int> verses = new HashSet<int>();

		/// <summary>
		/// Reads the verses of book <paramref name="bookNum"/> (0: every book the project has).
		/// With <paramref name="textOnly"/> only verses holding text count; otherwise every verse
		/// the text has a verse marker for.
		/// </summary>
		public ProjectReferences(ScrText scrText, bool textOnly, int bookNum)
		{
			IEnumerable<int> books = bookNum == 0 ? scrText.Settings.BooksPresentSet.SelectedBookNumbers : new[] { bookNum };
			foreach (int book in books)
			{
				IEnumerable<VerseRef> refs = textOnly ?
					scrText.Parser.VerseText(book, 0, false).Select(v => v.VerseRef) :
					scrText.Parser.VerseUsfm(scrText.Parser.GetUsfmTokens(book), book).Select(v => v.VerseRef);
				foreach (VerseRef vref in refs)
					foreach (VerseRef verse in vref.AllVerses())
						verses.Add(verse.BBBCCCVVV);
			}
		}

		/// <summary>
		/// True when the project has the verse <paramref name="bbbcccvvv"/>.
		/// </summary>
		public bool VerseExists(int bbbcccvvv)
		{
			return verses.Contains(bbbcccvvv);
		}
	}
}
