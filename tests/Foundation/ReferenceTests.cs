/*
 * Checks how reference ranges and book sets are turned into display text, and how a book name is
 * turned into a book number.
 */
using System.Linq;
using Paratext.Data;
using SIL.Scripture;
using Xunit;

namespace Tests.Foundation
{
	public class ReferenceTests
	{
		[Fact]
		public void ReferenceRange_GivesRangeText()
		{
			// The ends are given in reverse order, and the text still runs from verse 2 to verse
			// 6.
			var range = new ReferenceRange(new VerseRef("LEV 5:6"), new VerseRef("LEV 5:2"));
			Assert.Equal("LEV 5:2-6", range.SimplifiedLocalizedString(false));
			Assert.Equal("Leviticus 5:2-6", range.SimplifiedLocalizedString(true));
			var chapters = new ReferenceRange(new VerseRef("LUK 9:33"), new VerseRef("LUK 10:2"));
			// A range that crosses chapters is written with both chapter:verse ends and a spaced
			// dash.
			Assert.Equal("LUK 9:33 - 10:2", chapters.SimplifiedLocalizedString(false));
		}

		[Fact]
		public void BookSetSummary_NamesFirstAndLastBooks()
		{
			var books = new BookSet(new[] { 1, 2, 5 });
			// With more than two books, only the first and the last are named, with "..." between
			// them: {1,2,5} gives Genesis and Deuteronomy.
			Assert.Equal("Genesis, ..., Deuteronomy", books.Summary());
			Assert.Equal("Genesis, Exodus", new BookSet(new[] { 1, 2 }).Summary());
			// Called with the set {1,5}, whose books are all in this set, Summary returns
			// BookSetX.AllBooksMessage.
			Assert.Equal(BookSetX.AllBooksMessage, books.Summary(new BookSet(new[] { 1, 5 })));
			// The name lookup ignores case: "exodus" gives book 2.
			Assert.Equal(2, CanonX.BookNameToNumber("exodus"));
		}
	}
}
