/*
 * Exercises the versioning layer on a fresh test project. It commits through the versioned text,
 * reads history and older texts back, sends and receives between two clones through a folder-based
 * source, and keeps tip ids for send/receive. The constructor resets the versioning manager before
 * opening the project and fetching its versioned text, and Dispose deletes the project. Most tests
 * keep EnableHgPipeMode on for their whole length. The merge helper does the caller's half of a
 * Mercurial merge, and FolderSource maps each shared repository to a sub-folder, so a local clone
 * can serve as the remote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Paratext.Data;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Mergers;
using PtxUtils;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Repository
{
	/// <summary>
	/// xUnit runs the tests of one collection one after another; these tests use the static
	/// ScrTextCollection and VersioningManager, so they must not overlap with the other project
	/// tests.
	/// </summary>
	[Collection("ProjectModel")]
	public sealed class VersioningTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own project folder,
		/// deleted in Dispose.
		/// </summary>
		private readonly TestProject project = new TestProject();
		private readonly ScrText scrText;
		private readonly VersionedText versionedText;

		public VersioningTests()
		{
			// Clears whatever an earlier test left in the static manager before this test's
			// project is opened and looked up.
			VersioningManager.Reset();
			scrText = project.Open();
			versionedText = VersioningManager.Get(scrText);
		}

		public void Dispose() => project.Dispose();

		/// <summary>
		/// The Genesis book file of the test project, which several tests rewrite before
		/// committing.
		/// </summary>
		private string GenesisPath => Path.Combine(project.Dir, "01GENTPJ.SFM");

		[Fact]
		public void CommitLogAndTextAtRevision()
		{
			// A using declaration, so pipe mode stays on until the method returns.
			using var pipe = new EnableHgPipeMode();
			// Commit returns whether a revision was made: true for the first and the changed book,
			// false once nothing has changed since.
			Assert.True(versionedText.Commit("Start", true, false));
			File.WriteAllText(GenesisPath, TestProject.Genesis.Replace("In the beginning.", "At first."));
			Assert.True(versionedText.Commit("Genesis 1:1 changed", true, false));
			Assert.False(versionedText.Commit("Nothing", true, false));

			// The log lists the newest revision first: log[0] is the Genesis change, log[1] the
			// start, and the change's only parent is revision number 0.
			var log = Hg.Default.GetLog(versionedText.Repository, null, null);
			Assert.Equal(new[] { "Genesis 1:1 changed", "Start" }, log.Select(r => RevisionSummary.Parse(r.Description).Comment));
			// Every revision is recorded under the test project's user.
			Assert.All(log, r => Assert.Equal("Ann", r.User));
			Assert.Equal(new[] { 0 }, log[0].ParentRevNumbers);
			Assert.Contains("01GENTPJ.SFM", log[1].AffectedFileNames);

			// The book as it was at the first revision, whole and one chapter; and before it, nothing.
			IGetText first = versionedText.GetVersion(log[1].Id, true);
			// From the assertions: a verse 0 reference with false gives the whole book, and a 2:1
			// reference with true gives chapter 2 alone.
			Assert.Equal(TestProject.Genesis, first.GetText(new VerseRef(1, 1, 0), false, true));
			Assert.Equal("\\c 2\r\n\\p\r\n\\v 1 Thus.\r\n", first.GetText(new VerseRef(1, 2, 1), true, true));
			// The parent of the change is the start, which still held the first text; the start
			// has no parent, so its book text is empty.
			Assert.Equal(TestProject.Genesis, versionedText.GetParentVersion(log[0]).GetText(new VerseRef(1, 1, 0), false, true));
			Assert.Equal("", versionedText.GetParentVersion(log[1]).GetText(new VerseRef(1, 1, 0), false, true));

			// Chapter 1 changed in both revisions, chapter 2 only when the book was added.
			Assert.Equal(new[] { log[1].Id, log[0].Id }, Hg.Default.GetChangedChapter(versionedText.Repository, "01GENTPJ.SFM", "1"));
			Assert.Equal(new[] { log[1].Id }, Hg.Default.GetChangedChapter(versionedText.Repository, "01GENTPJ.SFM", "2"));
		}

		[Fact]
		public void PipeMode_AddsProjectRelativePath()
		{
			using var pipe = new EnableHgPipeMode();
			// Works on the repository directly, without the versioned text, to show that a file
			// added by its name relative to the project folder is listed under that name.
			Hg.Default.Init(project.Dir);
			Hg.Default.Add(project.Dir, "01GENTPJ.SFM");
			Assert.True(Hg.Default.Commit(project.Dir, "Ann", "Genesis"));
			Assert.Equal(new[] { "01GENTPJ.SFM" }, Hg.Default.GetFilesAvailableAtRevision(project.Dir, "tip"));
		}

		[Fact]
		public void Commit_VersionsOnlyProjectFiles_TakesOutMissingOnes()
		{
			// A backup file next to the book; the list asserted below leaves it out, so only
			// project files are versioned.
			File.WriteAllText(GenesisPath + ".bak", "old");
			versionedText.Commit("Start", true, false);
			// Deleted after the first commit, so the second commit removes it from the tip.
			File.Delete(Path.Combine(project.Dir, "02EXOTPJ.SFM"));
			versionedText.Commit("Exodus deleted", true, false);
			Assert.Equal(new[] { "01GENTPJ.SFM", "Settings.xml" }, Hg.Default.GetFilesAvailableAtRevision(project.Dir, "tip"));
		}

		[Fact]
		public void UnknownRevisionThrows()
		{
			// One commit so the repository has a revision; the id asked for below matches none of
			// its revisions.
			versionedText.Commit(null, true, false);
			Assert.Throws<HgUnknownRevisionException>(() => versionedText.GetVersion("abcdef123456", true));
		}

		[Fact]
		public void MementoKeepsTipIdsAndSeesMyChanges()
		{
			using var pipe = new EnableHgPipeMode();
			versionedText.Commit("Start", true, false);
			// A log of limit 1 gives only the newest revision, the start commit.
			HgRevision start = Hg.Default.GetLogWithLimit(project.Dir, 1)[0];
			var source = new FolderSource(Path.GetTempPath());
			// The last send/receive is put half a second after the start commit, so the start
			// counts as already sent and the project is not yet modified by its user.
			var sharedProject = new SharedProject
			{
				ScrTextName = "TPJ", ScrText = scrText, SendReceiveId = scrText.Guid,
				LastSendReceiveDate = start.CommitTimeStamp.DateTime.AddMilliseconds(500)
			};

			var memento = new SendReceiveMemento();
			// Records, for each shared project and this source, the repository's current tip id.
			SendReceiveMementoUtils.InitializeMementoTipIds(memento, new[] { sharedProject }, source);
			string path = Path.Combine(project.Folder, "memento.xml");
			// Written to a file and read back, to show that the tip id survives XML serialization.
			Memento.SetXml(memento, path);
			SendReceiveMemento readBack = Memento.GetXml<SendReceiveMemento>(path);
			Assert.Equal(Hg.Default.GetId(project.Dir), readBack.GetLastTipId(source, "TPJ", scrText.Guid));
			Assert.False(SendReceiveMementoUtils.IsProjectModifiedByMe(sharedProject));

			// Commit times have whole seconds: the change is committed in a later second than the start.
			Thread.Sleep(1000 - DateTime.Now.Millisecond);
			File.WriteAllText(GenesisPath, "\\id GEN\r\n");
			versionedText.Commit("Emptied", true, false);
			Assert.True(SendReceiveMementoUtils.IsProjectModifiedByMe(sharedProject));
		}

		[Fact]
		public void SendReceiveBetweenTwoClones()
		{
			using var pipe = new EnableHgPipeMode();
			versionedText.Commit("Start", true, false);
			string remoteFolder = Path.Combine(project.Folder, "remote");
			// The sub-folder must carry the project's short name, because FolderSource finds a
			// repository by that name.
			string bobRepo = Path.Combine(remoteFolder, "TPJ");
			Hg.Default.Clone(project.Dir, bobRepo);
			string bobGenesis = TestProject.Genesis.Replace("The earth.", "The land.");
			string bobExodus = "\\id EXO\r\n\\c 1\r\n\\p\r\n\\v 1 Names.\r\n";
			File.WriteAllText(Path.Combine(bobRepo, "01GENTPJ.SFM"), bobGenesis);
			File.WriteAllText(Path.Combine(bobRepo, "02EXOTPJ.SFM"), bobExodus);
			// Both clones now diverge from the start: the second clone changes Genesis 1:2 and
			// adds Exodus, the local clone changes Genesis 1:1.
			Hg.Default.Commit(bobRepo, "Bob", "Bob's changes");
			string annGenesis = TestProject.Genesis.Replace("In the beginning.", "At first.");
			File.WriteAllText(GenesisPath, annGenesis);
			versionedText.Commit("Ann's change", true, false);

			var source = new FolderSource(remoteFolder);
			var sharedRepo = new SharedRepository("TPJ", scrText.Guid, RepositoryType.Paratext8);
			// Sending before receiving would make a second head in the other clone.
			Assert.Throws<HgPushConflictException>(() => source.Push(project.Dir, sharedRepo));

			// Pull returns the ids of the revisions it brought in; here just the other clone's
			// single commit.
			string[] received = source.Pull(project.Dir, sharedRepo);
			Assert.Equal(new[] { Hg.Default.GetLogWithLimit(bobRepo, 1)[0].Id }, received);

			// Exodus, changed by Bob only, is merged by Mercurial; Genesis, changed by both, keeps
			// Ann's text and gets the parent's and Bob's texts beside it, which the caller merges
			// with the library's mergers.
			Hg.Default.Merge(project.Dir, received[0]);
			Assert.Equal(bobExodus, File.ReadAllText(Path.Combine(project.Dir, "02EXOTPJ.SFM")));
			Assert.Equal(annGenesis, File.ReadAllText(GenesisPath));
			Assert.Equal(TestProject.Genesis, File.ReadAllText(GenesisPath + ".parent"));
			Assert.Equal(bobGenesis, File.ReadAllText(GenesisPath + ".theirs"));

			// Must run before the commit, which would otherwise take the unmerged files, and it
			// deletes the side files it merges.
			MergeFilesChangedOnBothSides(scrText, "Bob");
			Assert.True(versionedText.Commit("Merged", true, false));
			// Now succeeds: the local tip holds both heads merged, so the other clone gets no
			// second head.
			source.Push(project.Dir, sharedRepo);
			// Pushing does not touch the other clone's working files, so they are updated to the
			// pushed tip before being read.
			Hg.Default.Update(bobRepo);
			// Both clones have both changes.
			string both = annGenesis.Replace("The earth.", "The land.");
			Assert.Equal(both, File.ReadAllText(GenesisPath));
			Assert.Equal(both, File.ReadAllText(Path.Combine(bobRepo, "01GENTPJ.SFM")));
			Assert.Equal(bobExodus, File.ReadAllText(Path.Combine(bobRepo, "02EXOTPJ.SFM")));
			// The pushed tip is the merge revision, with two parents.
			Assert.Equal(2, Hg.Default.GetLogWithLimit(bobRepo, 1)[0].ParentRevNumbers.Count);
		}

		[Fact]
		public void PullNewProject()
		{
			using var pipe = new EnableHgPipeMode();
			string remoteFolder = Path.Combine(project.Folder, "remote");
			string otherRepo = Path.Combine(remoteFolder, "TPK");
			// A fixed id put in place of the test project's id, so the new project's Settings.xml
			// has its own guid, matching the shared repository built below.
			const string otherId = "1123456789abcdef0123456789abcdef01234567";
			Directory.CreateDirectory(otherRepo);
			File.WriteAllText(Path.Combine(otherRepo, "Settings.xml"),
				File.ReadAllText(Path.Combine(project.Dir, "Settings.xml")).Replace("TPJ", "TPK").Replace(project.Id, otherId));
			File.WriteAllText(Path.Combine(otherRepo, "01GENTPK.SFM"), TestProject.Genesis);
			Hg.Default.Init(otherRepo);
			// Adds both written files, so the first commit holds the settings and the book.
			Hg.Default.AddRemove(otherRepo);
			Hg.Default.Commit(otherRepo, "Bob", "New project");
			var source = new FolderSource(remoteFolder);

			// Clones the repository named in the shared repository from the source folder, and the
			// new project then joins the collection under that name.
			Assert.True(source.PullNewProject(new SharedRepository("TPK", HexId.FromStr(otherId), RepositoryType.Paratext8)));
			ScrText pulled = ScrTextCollection.Find("TPK");
			Assert.Equal(TestProject.Genesis, pulled.GetText(1));
			Assert.True(VersioningManager.IsTextVersioned(pulled));

			// A repository that holds no project gives none, and leaves no folder.
			Hg.Default.Init(Path.Combine(remoteFolder, "NONE"));
			// An empty repository yields false.
			Assert.False(source.PullNewProject(new SharedRepository("NONE", HexId.CreateNew(), RepositoryType.Paratext8)));
			Assert.False(Directory.Exists(Path.Combine(project.Folder, "NONE")));
		}

		[Fact]
		public void RevisionGraphHeadsAndRoots()
		{
			// A graph of a root, two branches that merge in d, and e, whose parent x is not in the
			// list.
			var json = JArray.Parse("[{id:'a', parents:[]}, {id:'b', parents:['a']}, {id:'c', parents:['a']}," +
				"{id:'d', parents:['b','c']}, {id:'e', parents:['x']}]");
			RevisionInfoList list = RevisionInfoList.CreateList(json.Select(j => new RevisionInfo(j)));
			// Heads are the revisions with no children in the list; OrderBy is used because the
			// list's order is not being tested.
			Assert.Equal(new[] { "d", "e" }, list.Heads.Select(r => r.RevisionId).OrderBy(id => id));
			// A revision whose parent is not in the list counts as a root, with missing parents.
			Assert.Equal(new[] { "a", "e" }, list.Roots.Select(r => r.RevisionId).OrderBy(id => id));
			Assert.True(list.FindById("e").MissingParents);
			Assert.False(list.FindById("a").MissingParents);
			Assert.Equal(new[] { "b", "c" }, list.FindById("a").Children.Select(r => r.RevisionId).OrderBy(id => id));
		}

		/// <summary>
		/// The caller's part of a send/receive merge: each file the merge tool left with its
		/// parent's and their versions beside it is merged by the library's merger for its kind.
		/// </summary>
		private static void MergeFilesChangedOnBothSides(ScrText scrText, string theirName)
		{
			// Searches sub-folders too, so files in project sub-folders are merged as well.
			foreach (string theirsPath in Directory.GetFiles(scrText.Directory, "*.theirs", SearchOption.AllDirectories))
			{
				// Strips the suffix: ".../01GENTPJ.SFM.theirs" gives ".../01GENTPJ.SFM".
				string path = theirsPath.Substring(0, theirsPath.Length - ".theirs".Length);
				// The classifier is chosen by the project-relative path with forward slashes, and
				// all three versions use the same one, so they are read as the same kind of file.
				string relPath = Path.GetRelativePath(scrText.Directory, path).Replace('\\', '/');
				ProjectFileClassifier Load(string file)
				{
					ProjectFileClassifier classifier = ProjectFileClassifier.Get(relPath, scrText);
					classifier.Read(file);
					return classifier;
				}

				ProjectFileClassifier mine = Load(path);
				var messages = new List<MergeMessage>();
				// The merger of the local file merges the parent and their versions into mine,
				// which is then written back over the working file.
				mine.GetMerger().Merge(new ProjectFileMergeData(mine, Load(path + ".parent"), Load(theirsPath),
					scrText.User.Name, theirName, messages));
				mine.Write(path);
				mine.AfterMerge(messages);
				// Removes the side files, so a later search finds nothing more to merge for this
				// file.
				File.Delete(path + ".parent");
				File.Delete(theirsPath);
			}
		}
	}

	/// <summary>
	/// A send/receive source on a folder: the repository of a project is the folder's sub-folder of
	/// the project's name (for a test, another clone of the project).
	/// </summary>
	public sealed class FolderSource : SharedRepositorySource
	{
		private readonly string folder;

		public FolderSource(string folder) => this.folder = folder;

		/// <summary>
		/// Includes the folder, so two folder sources differ in id.
		/// </summary>
		public override string Id => "folder:" + folder;

		public override SRSourceTypes Type => SRSourceTypes.Folder;

		public override string Name => "Folder";

		/// <summary>
		/// For a folder "remote" and project "TPJ" this gives "remote/TPJ", where the send/receive
		/// test put its clone.
		/// </summary>
		public override string GetHgUri(SharedRepository sharedRepository) => Path.Combine(folder, sharedRepository.ScrTextName);
	}
}
