/*
 * Tests the factory terms list, looked up by id, by lemma plus verse and by reference ids. Also
 * tests the project's own list, whose file appears on save and which is read again when another
 * writer releases its lock, and a list built for export. xUnit builds a new instance for each
 * test, so each test gets its own TestProject, disposed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Terms;
using PtxUtils;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Terms
{
	/// <summary>
	/// Terms lists: the factory list shipped with the library, a project's own list, an exported list.
	/// </summary>
	[Collection("ProjectModel")]
	public sealed class BiblicalTermsTests : IDisposable
	{
		private const string Earth = "אֶרֶץ";
		private const string Abraham = "אַבְרָהָם";
		private readonly TestProject project = new TestProject();
		private readonly ScrText scrText;

		public BiblicalTermsTests()
		{
			scrText = project.Open();
		}

		public void Dispose()
		{
			project.Dispose();
		}

		[Fact]
		public void FactoryListFindsTermsByIdLemmaAndReference()
		{
			BiblicalTerms list = BiblicalTerms.GetBiblicalTerms(scrText.Settings);

			Assert.Equal("earth; land", list.Get(Earth).Gloss);
			// Lemma plus verse finds the term, and lemmaKnown reports that the lemma itself is in
			// the list.
			Term found = list.GetMatchingTerm(Earth, new VerseRef("GEN 1:2", ScrVers.English), out bool lemmaKnown, false);
			Assert.True(lemmaKnown);
			Assert.Equal("earth; land", found.Gloss);
			// The lemma of a term with a sense number is found without it.
			Assert.Equal("word", list.GetMatchingTerm("λόγος", new VerseRef("JHN 1:1", ScrVers.English), out _, false).Gloss);
			Assert.Equal("God", list.GetTermByReference(new[] { "00100100100009", "00100100100004" }).Gloss);
			// Of the factory list's terms, only Abraham is a name.
			Assert.Equal(new[] { "Abraham" }, BiblicalTerms.GetNameTerms().Select(t => t.Gloss));
		}

		[Fact]
		public void LookupsThatFindNothing()
		{
			BiblicalTerms list = BiblicalTerms.GetBiblicalTerms(scrText.Settings);

			Assert.Throws<ArgumentException>(() => list.Get("none"));
			Assert.Null(list.GetIfPresent("none"));
			// A known lemma in a verse where the term does not occur
			Assert.Null(list.GetMatchingTerm(Earth, new VerseRef("EXO 1:1", ScrVers.English), out bool lemmaKnown, false));
			Assert.True(lemmaKnown);
			Assert.Null(list.GetMatchingTerm("none", new VerseRef("GEN 1:1", ScrVers.English), out lemmaKnown, false));
			Assert.False(lemmaKnown);
			Assert.Null(list.GetTermByReference(new[] { "00100100100009" }));
		}

		[Fact]
		public void ProjectListTakesATermIsSavedAndReadBack()
		{
			Term abraham = BiblicalTerms.GetBiblicalTerms(scrText.Settings).Get(Abraham);
			BiblicalTerms own = BiblicalTerms.GetProjectBiblicalTerms(scrText);
			// The project list has no file until it is saved.
			Assert.False(File.Exists(Path.Combine(project.Dir, "ProjectBiblicalTerms.xml")));

			own.Add(abraham.Clone(true));
			// A second term with the same id is rejected.
			Assert.Throws<ArgumentException>(() => own.Add(abraham.Clone(true)));
			own.Save();

			var read = Memento.GetXml<BiblicalTermsList>(Path.Combine(project.Dir, "ProjectBiblicalTerms.xml"));
			Term term = Assert.Single(read.Terms);
			Assert.Equal(abraham.Id, term.Id);
			// The clone keeps its category and verse references through the save.
			Assert.Equal(new[] { "PN" }, term.CategoryIds);
			Assert.Equal(new[] { "GEN 17:5", "MAT 1:1" }, term.VerseRefs().Select(v => v.ToString()));
		}

		[Fact]
		public void ReferenceLookupSeesTheListReadAgain()
		{
			ScrText tpj = ScrTextCollection.Get("TPJ");
			BiblicalTerms own = BiblicalTerms.GetProjectBiblicalTerms(tpj);
			// The list is taken before its file exists, so its first lookup finds nothing.
			Assert.Null(own.GetTermByReference("00100100100004"));

			// Another writer puts the factory list there and releases its lock with notice.
			WriteLock other = WriteLockManager.Default.ObtainLock(WriteScope.ProjectFile(tpj, "ProjectBiblicalTerms.xml"), "other");
			File.Copy(BiblicalTerms.GetBiblicalTerms(scrText.Settings).Info.FullPath, Path.Combine(project.Dir, "ProjectBiblicalTerms.xml"));
			other.ReleaseAndNotify();

			// Releasing the lock with notice makes the list already held read the new file: the
			// factory list's four terms, and a reference lookup that now finds God.
			Assert.Equal(4, own.Terms.Count());
			Assert.Equal("God", own.GetTermByReference("00100100100004").Gloss);
		}

		[Fact]
		public void ListIsExportedToAFile()
		{
			BiblicalTerms factory = BiblicalTerms.GetBiblicalTerms(scrText.Settings);
			BiblicalTerms export = BiblicalTerms.CreateEmptyListForExport();
			// Leaving out God takes the factory's four terms down to the three cloned into the
			// export list.
			export.AddMultiple(factory.Terms.Where(t => t.Gloss != "God").Select(t => t.Clone(true)), true);
			string path = Path.Combine(project.Folder, "export.xml");

			BiblicalTerms.SaveExportedList(export, path);

			var read = Memento.GetXml<BiblicalTermsList>(path);
			Assert.Equal(3, read.Terms.Count());
			Assert.Equal(new[] { "GEN 1:1", "GEN 1:2", "GEN 2:1" }, read[Earth].VerseRefs().Select(v => v.ToString()));
			// Only a list made for export can be exported.
			Assert.Throws<ArgumentException>(() => BiblicalTerms.SaveExportedList(factory, path));
		}
	}
}
