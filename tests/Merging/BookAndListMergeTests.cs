using System.Linq;
using Paratext.Data.Repository.Mergers;
using Xunit;

namespace Tests.Merging
{
	/// <summary>
	/// Merging books, hyphenation lists and study-bible additions as a send/receive does.
	/// </summary>
	[Collection("ProjectModel")]
	public class BookAndListMergeTests
	{
		private static string[] Lines(string text) =>
			text.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("#") && !l.Contains("\"")).ToArray();

		[Fact]
		public void HyphenationList_WordsAddedChangedDeleted_ConflictTakesTheirsUnlessAGuess()
		{
			const string parent = "*ba=na=na\r\nap=ple\r\n*fig\r\n*kiwi\r\n";
			// Mine: apple approved, fig changed, cherry added, kiwi deleted; theirs: banana changed,
			// apple guessed again, fig changed, date added.
			var data = MergeData.Of("*ba=na=na\r\n*app=le\r\n*f=ig\r\n*cher=ry\r\n", parent, "*ba=nana\r\na=pple\r\n*fi=g\r\n*kiwi\r\ndate\r\n");
			new HyphenationFileMerger().Merge(data);
			Assert.Equal(new[] { "*app=le", "*ba=nana", "*cher=ry", "*fi=g", "date" }, Lines(data.Mine.Text));
		}
	}
}
