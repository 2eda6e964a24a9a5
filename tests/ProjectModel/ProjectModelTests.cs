/*
 * Tests the project model against a temp project: finding the project in the collection, reading
 * and writing chapters and books, normalization, write locks and their listeners, user permissions
 * and custom canons. Each test makes its own TestProject and opens fresh ScrText objects on it to
 * confirm that changes reached disk.
 */
using System;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Users;
using SIL.Scripture;
using Xunit;

namespace Tests.ProjectModel
{
	[Collection("ProjectModel")]
	public class ProjectModelTests
	{
		[Fact]
		public void ProjectsFolderFindsProjectByNameAndIdAndSkipsFolderWithoutSettings()
		{
			using (var project = new TestProject())
			{
				ScrText byName = ScrTextCollection.Find("TPJ");
				Assert.Equal("Test project", byName.FullName);
				Assert.Same(byName, ScrTextCollection.FindById(HexId.FromStr(project.Id), null, false, false, true));
				Assert.Null(ScrTextCollection.Find("NotAProject"));
				// The NotAProject folder has no Settings.xml, so only TPJ counts.
				Assert.Single(ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible));
			}
		}

		[Fact]
		public void ChapterIsReadAndWrittenChapterReadsBackFromFreshProject()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				// With the first flag true only chapter 2 comes back; the whole-book read below
				// passes false.
				Assert.Equal("\\c 2\r\n\\p\r\n\\v 1 Thus.\r\n", scrText.GetText(new VerseRef(1, 2, 0), true, false));
				Assert.Equal(new[] { 1, 2 }, scrText.Settings.BooksPresentSet.SelectedBookNumbers.ToArray());
				Assert.Equal("The earth.", scrText.GetVerseText(new VerseRef(1, 1, 2)).Trim());

				WriteLock writeLock = scrText.ObtainLock(1, 2);
				scrText.PutText(1, 2, false, "\\c 2\r\n\\p\r\n\\v 1 Changed.\r\n", writeLock);
				writeLock.Release();

				// A second ScrText reads from disk, so the whole book must show the one changed
				// verse.
				string book = project.Open().GetText(new VerseRef(1, 1, 0), false, false);
				Assert.Equal(TestProject.Genesis.Replace("Thus.", "Changed."), book);
			}
		}

		[Fact]
		public void NewBookWrittenJoinsBooksPresent()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				// Chapter 0 with no lock writes Matthew as a whole new book; a fresh open then
				// finds it among the books present.
				scrText.PutText(40, 0, false, "\\id MAT\r\n\\c 1\r\n\\p\r\n\\v 1 The book.\r\n", null);
				Assert.Equal("The book.", scrText.GetVerseText(new VerseRef(40, 1, 1)).Trim());
				Assert.True(project.Open().Settings.BooksPresentSet.IsSelected(40));
			}
		}

		[Fact]
		public void NormalizeGivesProjectsForm()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				scrText.Settings.SetSetting("NormalizationForm", "NFD");
				// Under NFD the precomposed é comes back as e followed by a combining acute
				// accent.
				Assert.Equal("e\u0301", scrText.Normalize("\u00e9", true));
			}
		}

		[Fact]
		public void WritingWithLockNotCoveringChapterIsRefused()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				WriteLock writeLock = scrText.ObtainLock(1, 1);
				// A lock on chapter 1 does not cover chapter 2, so the write throws and the file
				// keeps its original text.
				Assert.Throws<ArgumentException>(() => scrText.PutText(1, 2, false, "\\c 2\r\n", writeLock));
				writeLock.Release();
				Assert.Equal(TestProject.Genesis, File.ReadAllText(scrText.BookFilePath(1)));
			}
		}

		[Fact]
		public void ChapterLockBlocksOverlappingLockNotDisjointAndListenerHearsRelease()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				int retries = WriteLockManager.MaxRetries;
				// With no retries, a conflicting lock request returns null at once. The static
				// value is restored in finally so later tests are unaffected.
				WriteLockManager.MaxRetries = 0;
				WriteScope heard = null;
				ChangeListenerDelegate listener = (l, scope) => heard = scope;
				// The listener watches all of Genesis and is told of any scope that overlaps it.
				WriteLockManager.Default.AddChangeListener(listener, false, WriteScope.ProjectText(scrText, 1),
					WriteLockManager.ListenerScopeTypes.Overlaps);
				try
				{
					WriteLock chapterLock = scrText.ObtainLock(1, 2);
					// A whole-book lock overlaps the held chapter 2 lock and is refused, while
					// chapter 1 is disjoint and is granted.
					Assert.Null(scrText.ObtainLock(1, 0));
					WriteLock other = scrText.ObtainLock(1, 1);
					Assert.NotNull(other);
					other.Release();

					chapterLock.ReleaseAndNotify();
					// Releasing with notification reports exactly the chapter 2 scope, and
					// afterwards the whole book can be locked.
					Assert.Equal(WriteScope.ProjectText(scrText, 1, 2), heard);
					scrText.ObtainLock(1, 0).Release();
				}
				finally
				{
					WriteLockManager.MaxRetries = retries;
					WriteLockManager.Default.RemoveChangeListener(listener);
				}
			}
		}

		[Fact]
		public void UserRoleAndChapterRightsAreSavedAndReadBack()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				var permissions = (ProjectPermissionManager)scrText.Permissions;
				// The first administrator is the user the project was opened as, as the role check
				// on read-back expects.
				permissions.CreateFirstAdminUser();
				permissions.CreateUser("Bob", UserRoles.TeamMember);
				permissions.SetPermission("Bob", 1, 2, scrText.Settings.Versification, PermissionSet.Manual, true);
				permissions.Save();

				PermissionManager read = project.Open().Permissions;
				Assert.Equal(UserRoles.Administrator, read.GetRole("Ann"));
				Assert.Equal(UserRoles.TeamMember, read.GetRole("Bob"));
				Assert.True(read.CanEdit(1, 2, "Bob", PermissionSet.Merged));
				Assert.False(read.CanEdit(1, 1, "Bob", PermissionSet.Merged));
				// Only chapter 2 was granted manually, so it is the sole editable chapter of
				// Genesis.
				Assert.Equal(new[] { 2 }, read.GetEditableChapters(1, ScrVers.English, "Bob", PermissionSet.Manual).ToArray());
			}
		}

		[Fact]
		public void CustomCanonMadeDefaultIsSaved()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = ScrTextCollection.Get("TPJ");
				var data = new CanonsData();
				data.Canons.Add(new CustomCanon { Name = "Torah", BookSet = new BookSet(new[] { 1, 2, 3, 4, 5 }) });
				CanonsDataServices.SaveDataToCanonsFile(scrText, data);

				var saved = scrText.FileManager.GetXml<CanonsData>(CanonsFile.FileName);
				// A single saved custom canon becomes the default, with all five of its books.
				Assert.Equal("Torah", saved.DefaultCanon.Name);
				Assert.Equal(5, saved.DefaultCanon.BookSet.Count);
			}
		}
	}
}
