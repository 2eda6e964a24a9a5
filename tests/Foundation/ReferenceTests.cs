using System.Linq;
using Paratext.Data;
using SIL.Scripture;
using Xunit;

namespace Tests.Foundation
{
	public class ReferenceTests
	{
		[Fact]
		public void VerseRef_ParsesComparesAndMoves()
		{
			var gen = new VerseRef("GEN 1:31");
			Assert.Equal(1001031, gen.BBBCCCVVV);
			Assert.True(gen.NextVerse());
			Assert.Equal("GEN 2:1", gen.ToString());

			var range = new VerseRef("MAT 5:3-10");
			Assert.Equal(8, range.AllVerses().Count());
			Assert.True(new VerseRef("MAT 5:3") < new VerseRef("MAT 5:10"));

			Assert.False(VerseRef.TryParse("XYZ 1:1", out _));
			Assert.Throws<VerseRefException>(() => new VerseRef("GEN x:1"));
		}

		[Fact]
		public void VerseRef_ChangesVersificationWhereCountsDiffer()
		{
			var mal = new VerseRef("MAL 4:1", ScrVers.English);
			mal.ChangeVersification(ScrVers.Original);
			Assert.Equal("MAL 3:19", mal.ToString());
			Assert.Equal(24, ScrVers.Original.GetLastVerse(39, 3));
			Assert.Equal(18, ScrVers.English.GetLastVerse(39, 3));
		}

		[Fact]
		public void ReferenceRange_GivesRangeText()
		{
			var range = new ReferenceRange(new VerseRef("LEV 5:6"), new VerseRef("LEV 5:2"));
			Assert.Equal("LEV 5:2-6", range.SimplifiedLocalizedString(false));
			Assert.Equal("Leviticus 5:2-6", range.SimplifiedLocalizedString(true));
			var chapters = new ReferenceRange(new VerseRef("LUK 9:33"), new VerseRef("LUK 10:2"));
			Assert.Equal("LUK 9:33 - 10:2", chapters.SimplifiedLocalizedString(false));
		}

		[Fact]
		public void BookSetSummary_NamesFirstAndLastBooks()
		{
			var books = new BookSet(new[] { 1, 2, 5 });
			Assert.Equal("Genesis, ..., Deuteronomy", books.Summary());
			Assert.Equal("Genesis, Exodus", new BookSet(new[] { 1, 2 }).Summary());
			Assert.Equal(BookSetX.AllBooksMessage, books.Summary(new BookSet(new[] { 1, 5 })));
			Assert.Equal(2, CanonX.BookNameToNumber("exodus"));
		}
	}
}
