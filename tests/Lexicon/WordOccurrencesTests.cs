using System.Linq;
using Paratext.Data;
using Paratext.Data.Words;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Lexicon
{
	/// <summary>
	/// Word occurrences of the test project's text and the words written in more than one
	/// encoding.
	/// </summary>
	[Collection("ProjectModel")]
	public class WordOccurrencesTests
	{
		/// <summary>
		/// The project, given an id of its own: the caches are kept by project id, and every test
		/// project has the same one.
		/// </summary>
		private static ScrText ProjectWithNewId()
		{
			ScrText scrText = ScrTextCollection.Get("TPJ");
			scrText.Settings.SetSetting("Guid", HexId.CreateNew().ToString());
			return scrText;
		}

		[Fact]
		public void WordOccurrencesOfTheTextAreCountedByVerseAndCase()
		{
			using (new TestProject())
			{
				ScrText scrText = ProjectWithNewId();
				var occurrences = WordOccurrencesCache.Get(scrText).GetOccurrences();
				WordOccurrences the = occurrences["the"];
				Assert.Equal(3, the.Count);
				Assert.Equal(2, the.LowercaseCount);
				Assert.Equal(new[] { "the", "The" }, the.CaseForms);
				Assert.Equal(new[] { "GEN 1:1", "GEN 1:2", "EXO 1:1" }, the.Verses.Select(v => v.ToString()));
				Assert.Equal("Thus", occurrences["thus"].SpecificCase);
				Assert.False(occurrences.ContainsKey("id"));
				Assert.Equal(new[] { "beginning", "earth", "in", "the", "thus" },
					WordOccurrencesCache.Get(scrText).GetOccurrences(1).Keys.OrderBy(w => w));
			}
		}

		[Fact]
		public void ChangedTextGivesWordsInTwoEncodingsAndTheirLetter()
		{
			using (new TestProject())
			{
				ScrText scrText = ProjectWithNewId();
				WordOccurrencesCache cache = WordOccurrencesCache.Get(scrText);
				Assert.Empty(cache.GetInconsistentWords());

				scrText.PutText(2, 1, false, "\\c 1\r\n\\p\r\n\\v 1 caf\u00e9 and cafe\u0301.\r\n", null);
				Assert.Equal(new[] { "caf\u00e9", "cafe\u0301" }, cache.GetInconsistentWords().Single());
				Assert.Equal(new[] { "\u00e9" }, cache.GetInconistentLetters());
				Assert.Equal(2, cache.GetOccurrences()["caf\u00e9"].Count);
			}
		}
	}
}
