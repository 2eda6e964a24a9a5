/*
 * Builds one Mercurial history for the test class, then checks which books, chapters and verses
 * each revision changed. It also checks how revision filters by user, file type, date and text
 * select from that history, including a saved compound filter converted to filters and back. The
 * fixture's revisions are read once and shared by both tests.
 */
using System;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Filters;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Repository
{
	/// <summary>
	/// A project with three revisions, newest first: Bob's removal of Exodus, Ann's change of
	/// Genesis, the start. Made once for the tests of the class (Mercurial is slow to start).
	/// </summary>
	public sealed class RevisionsFixture : IDisposable
	{
		public readonly TestProject Project = new TestProject();
		public readonly ScrText ScrText;
		public readonly RevisionChangeInfo[] Revisions;

		public RevisionsFixture()
		{
			// The pipe-mode object lives until the constructor ends, covering each Hg call made
			// here.
			using var pipe = new EnableHgPipeMode();
			VersioningManager.Reset();
			ScrText = Project.Open();
			VersionedText versionedText = VersioningManager.Get(ScrText);
			versionedText.Commit("Start", true, false);
			// Genesis changes in 1:1 and 2:1, gains verse 1:3 after 1:2, and gains a chapter 3.
			File.WriteAllText(Path.Combine(Project.Dir, "01GENTPJ.SFM"),
				TestProject.Genesis.Replace("In the beginning.", "At first.").Replace("The earth.\r\n", "The earth.\r\n\\v 3 Light.\r\n")
					.Replace("Thus.", "So.") + "\\c 3\r\n\\p\r\n\\v 1 Now.\r\n");
			versionedText.Commit("Genesis reworded", true, false);
			Hg.Default.Remove(Project.Dir, Path.Combine(Project.Dir, "02EXOTPJ.SFM"));
			// This commit goes straight through Hg under another user name, with its comment
			// wrapped in a revision summary so it parses like the others.
			Hg.Default.Commit(Project.Dir, "Bob", new RevisionSummary("Exodus removed").ToXmlString());
			// The log lists the newest revision first, so index 0 is the removal, index 1 the
			// Genesis change and index 2 the start.
			Revisions = Hg.Default.GetLog(Project.Dir, null, null).Select(r => new RevisionChangeInfo(versionedText, r)).ToArray();
		}

		public void Dispose() => Project.Dispose();
	}

	[Collection("ProjectModel")]
	public sealed class RevisionChangesTests : IClassFixture<RevisionsFixture>
	{
		private readonly ScrText scrText;
		private readonly RevisionChangeInfo[] revisions;

		public RevisionChangesTests(RevisionsFixture fixture)
		{
			scrText = fixture.ScrText;
			revisions = fixture.Revisions;
		}

		[Fact]
		public void BooksChaptersAndVersesARevisionChanged()
		{
			Assert.Equal(new[] { "01GENTPJ.SFM", "02EXOTPJ.SFM" },
				revisions[2].FilesChanged.Single(files => files.Key == ProjectFileType.Books).Value.Select(change => change.File.FilePath));
			RevisionChangeInfo genesisChange = revisions[1];
			Assert.True(genesisChange.HasChange(ProjectFileType.Books));
			Assert.False(genesisChange.HasChangesInBook(2));
			BookChanges genesis = genesisChange.GetChangesForBook(1);
			Assert.Equal(Hg.FileStatus.Modified, genesis.Status);
			Assert.True(genesis.VerseInChapterHasChange(1, 1));
			// A verse is unchanged by one added after it.
			Assert.False(genesis.VerseInChapterHasChange(1, 2));
			Assert.True(genesis.VerseInChapterHasChange(2, 1));
			// The new chapter 3 counts its heading (verse 0) and its verse.
			Assert.Equal(5, genesis.TotalVersesChanged);
			// Changes fall in chapters 1, 2 and 3, written as the range 1-3.
			Assert.Equal("1-3", genesis.ChapterChangedString);

			// A book the first revision brought in is added; one deleted is removed.
			Assert.Equal(Hg.FileStatus.Added, revisions[2].GetChangesForBook(2).Status);
			Assert.Equal(Hg.FileStatus.Removed, revisions[0].GetChangesForBook(2).Status);
		}

		[Fact]
		public void HistoryFilteredByUserFileTypeDateAndText()
		{
			string[] Kept(FilterComponent<RevisionChangeInfo> filter) =>
				revisions.Where(filter.Accept).Select(r => RevisionSummary.Parse(r.Revision.Description).Comment).ToArray();

			var adapter = new RevisionsFilterSelectionAdapterBase(scrText);
			// The first two commits were made through the project under the opening user's name.
			Assert.Equal(new[] { "Genesis reworded", "Start" }, Kept(new UsersFilter(new[] { scrText.User.Name })));
			Assert.Equal(new[] { "Exodus removed" }, Kept(new UsersFilter(new[] { "Bob" })));
			// Only the start revision includes the settings file.
			Assert.Equal(new[] { "Start" }, Kept(new FileChangesFilter(new[] { ProjectFileType.PropertiesAndSettings })));
			// Text matching ignores case, so REWORD finds "Genesis reworded".
			Assert.Equal(new[] { "Genesis reworded" }, Kept(new TextFilter("REWORD")));
			DateTimeOffset start = revisions[2].Revision.CommitTimeStamp;
			// All three commits fall within a minute of the first one.
			Assert.Equal(3, Kept(new DateFilter(start, start.AddMinutes(1))).Length);
			Assert.Empty(Kept(new DateFilter(start.AddDays(-2), start.AddDays(-1))));

			// A saved filter of users, file types and dates reads back as the same filters.
			var saved = new CustomCompoundFilter { Description = "Bob's books" };
			saved.Settings.Add(RevisionsFilterSelectionAdapterBase.CreateUsersSetting(new[] { "Bob", "Cy" }));
			saved.Settings.Add(RevisionsFilterSelectionAdapterBase.CreateFileChangesSetting(new[] { ProjectFileType.Books }));
			saved.Settings.Add(RevisionsFilterSelectionAdapterBase.CreateDateSetting(start, start.AddMinutes(1)));
			CompoundFilter<RevisionChangeInfo> filter = adapter.ConvertToFilter(saved);
			// A revision must pass each saved setting. The Genesis change matches books and dates
			// but not the users, which leaves only the removal of Exodus.
			Assert.Equal(new[] { revisions[0] }, revisions.Where(filter.Accept));
			// Converting the filter back gives settings equal to the ones saved.
			Assert.True(saved.Equals(adapter.ConvertFromFilter(filter)));
		}
	}
}
