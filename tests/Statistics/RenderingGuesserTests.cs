/*
 * Writes the parallel projects, a project terms list with two terms, and a settings entry that
 * points the project at that list. It then checks the guesser's first guess for one term, and that
 * GuessAll stores a guess just for terms of the category it is given.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Terms;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Statistics
{
	/// <summary>
	/// Renderings of terms guessed from the translation of the parallel projects, with a project
	/// terms list whose terms "lion" and "Abraham" refer to the verses where they occur.
	/// </summary>
	[Collection("ProjectModel")]
	public class RenderingGuesserTests
	{
		/// <summary>
		/// Turns each verse index into the reference form of the list: index 13 gives
		/// "001002002000", chapter 13/12+1 = 2 and verse 13%12+1 = 2, the same verse
		/// StatisticsTests.Book writes for index 13.
		/// </summary>
		private static string Term(string id, string category, string gloss, int[] verses)
		{
			return $"<Term Id=\"{id}\"><Category>{category}</Category><Language>Hebrew</Language><Gloss>{gloss}</Gloss><References>" +
				string.Concat(verses.Select(v => $"<Verse>001{v / 12 + 1:000}{v % 12 + 1:000}000</Verse>")) + "</References></Term>";
		}

		[Fact]
		public void Guesses_PutTheWordThatAlwaysMeetsTheTermFirst_AndGuessAllStoresThem()
		{
			using (var project = new TestProject())
			{
				StatisticsTests.WriteParallelProjects(project);
				File.WriteAllText(Path.Combine(project.Dir, "ProjectBiblicalTerms.xml"),
					"<BiblicalTermsList><Versification>4</Versification>" + Term("lion", "AN", "lion", StatisticsTests.lionVerses) +
					Term("Abraham", "PN", "Abraham", StatisticsTests.abrahamVerses) + "</BiblicalTermsList>");
				string settings = Path.Combine(project.Dir, "Settings.xml");
				// Inserted before the closing tag, so the project's settings name the project list
				// as its biblical terms list.
				File.WriteAllText(settings, File.ReadAllText(settings).Replace("</ScriptureText>",
					"<BiblicalTermsListSetting>Project:TPJ:ProjectBiblicalTerms.xml</BiblicalTermsListSetting></ScriptureText>"));
				ScrText scrText = project.Open();
				var guesser = new RenderingGuesser(scrText, ScrTextCollection.Get("SRC"));
				BiblicalTerms terms = BiblicalTerms.GetBiblicalTerms(scrText.Settings);

				Assert.Equal("simba", guesser.GetGuessesForTerm(terms.Get("lion")).First());

				// Only the "PN" category is guessed: Abraham, a PN term, gets a stored guess,
				// while lion, an AN term, gets no rendering.
				guesser.GuessAll(new List<string> { "PN" });

				TermRenderings renderings = TermRenderings.GetTermRenderings(scrText);
				Assert.True(renderings.GetRendering("Abraham").Guess);
				Assert.Equal(new[] { "Ibrahimu" }, renderings.GetRendering("Abraham").RenderingsEntries);
				Assert.False(renderings.HasRendering("lion"));
			}
		}
	}
}
