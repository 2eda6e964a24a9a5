using System;
using System.Collections.Generic;
using System.IO;
using Paratext.Data;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Mergers;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Repository
{
	[Collection("ProjectModel")]
	public sealed class SendReceiveMergeTests : IDisposable
	{
		private readonly TestProject project = new TestProject();

		public void Dispose() => project.Dispose();

		[Fact]
		public void BothUsersChangesOfOneBookMergedByTheLibrary()
		{
			using var pipe = new EnableHgPipeMode();
			VersioningManager.Reset();
			ScrText scrText = project.Open();
			VersionedText versionedText = VersioningManager.Get(scrText);
			versionedText.Commit("Start", true, false);
			string remoteFolder = Path.Combine(project.Folder, "remote");
			string bobRepo = Path.Combine(remoteFolder, "TPJ");
			Hg.Default.Clone(project.Dir, bobRepo);
			string bobGenesis = Path.Combine(bobRepo, "01GENTPJ.SFM");
			string annGenesis = Path.Combine(project.Dir, "01GENTPJ.SFM");
			File.WriteAllText(bobGenesis, TestProject.Genesis.Replace("The earth.", "The land."));
			Hg.Default.Commit(bobRepo, "Bob", "Bob's change");
			File.WriteAllText(annGenesis, TestProject.Genesis.Replace("In the beginning.", "At first."));
			versionedText.Commit("Ann's change", true, false);

			var source = new FolderSource(remoteFolder);
			var sharedRepo = new SharedRepository("TPJ", scrText.Guid, RepositoryType.Paratext8);
			string[] received = source.Pull(project.Dir, sharedRepo);
			Hg.Default.Merge(project.Dir, received[0]);
			MergeFilesChangedOnBothSides(scrText, "Bob");
			versionedText.Commit("Merged", true, false);
			source.Push(project.Dir, sharedRepo);
			Hg.Default.Update(bobRepo);

			string both = TestProject.Genesis.Replace("In the beginning.", "At first.").Replace("The earth.", "The land.");
			// (The book merger writes the book without its final line break.)
			Assert.Equal(both.TrimEnd(), File.ReadAllText(annGenesis));
			Assert.Equal(File.ReadAllText(annGenesis), File.ReadAllText(bobGenesis));
		}

		/// <summary>
		/// The caller's part of a send/receive merge: each file the merge tool left with its
		/// parent's and their versions beside it is merged by the library's merger for its kind.
		/// </summary>
		private static void MergeFilesChangedOnBothSides(ScrText scrText, string theirName)
		{
			foreach (string theirsPath in Directory.GetFiles(scrText.Directory, "*.theirs", SearchOption.AllDirectories))
			{
				string path = theirsPath.Substring(0, theirsPath.Length - ".theirs".Length);
				string relPath = Path.GetRelativePath(scrText.Directory, path).Replace('\\', '/');
				ProjectFileClassifier Load(string file)
				{
					ProjectFileClassifier classifier = ProjectFileClassifier.Get(relPath, scrText);
					classifier.Read(file);
					return classifier;
				}

				ProjectFileClassifier mine = Load(path);
				var messages = new List<MergeMessage>();
				mine.GetMerger().Merge(new ProjectFileMergeData(mine, Load(path + ".parent"), Load(theirsPath),
					scrText.User.Name, theirName, messages));
				mine.Write(path);
				mine.AfterMerge(messages);
				File.Delete(path + ".parent");
				File.Delete(theirsPath);
			}
		}
	}
}
