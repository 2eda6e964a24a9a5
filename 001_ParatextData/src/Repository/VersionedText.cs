using System;
using System.IO;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// A project under version control: its folder is a Mercurial repository. Gives the project's
	/// text now or as it was at a revision, and commits the project's changes.
	/// </summary>
	public sealed class VersionedText : IGetText
	{
		private readonly string rev;
		private readonly IGetText revisionText;
		private readonly IGetText additionsRevisionText;

		/// <summary>
		/// The project's text as it is now.
		/// </summary>
		public VersionedText(ScrText scrText)
		{
			ScrText = scrText;
		}

		private VersionedText(ScrText scrText, string rev)
			: this(scrText)
		{
			this.rev = rev;
			revisionText = new VersionGetText(this, rev);
			if (scrText.Settings.IsStudyBibleAdditions)
				additionsRevisionText = new StudyBibleAdditionsVersionGetText(this, rev);
		}

		/// <summary>
		/// The project.
		/// </summary>
		public ScrText ScrText { get; }

		/// <summary>
		/// The folder of the project's repository.
		/// </summary>
		public string Repository => ScrText.Directory;

		/// <summary>
		/// Commits the project's changes as its user, the comment kept in the revision's summary.
		/// The project gets an id first when it has none, and its folder becomes a repository when
		/// it is not one. With <paramref name="addNewFiles"/> new project files (as the classifier
		/// counts them) are put under version control and missing files taken out; otherwise only
		/// changes to versioned files are committed. False when there was nothing to commit.
		/// </summary>
		public bool Commit(string comment, bool addNewFiles, bool isNormalizationChange)
		{
			if (ScrText.Guid == null)
			{
				ScrText.Settings.SetSetting("Guid", HexId.CreateNew().ToString());
				ScrText.Settings.Save(false);
			}

			if (!Hg.Default.IsRepository(Repository))
				Hg.Default.Init(Repository);
			if (addNewFiles)
			{
				string[] newFiles = Hg.Default.GetUnknownFiles(Repository).Where(f => ProjectFileClassifier.Get(f, ScrText).IsProjectFile).ToArray();
				if (newFiles.Length > 0)
					Hg.Default.Add(Repository, newFiles);
				string[] missingFiles = Hg.Default.GetStatuses(Repository, null, null)
					.Where(s => s.Value == Hg.FileStatus.Deleted).Select(s => s.Key).ToArray();
				if (missingFiles.Length > 0)
					Hg.Default.Remove(Repository, missingFiles);
			}

			RevisionSummary summary = new RevisionSummary(comment)
			{
				MachineName = Environment.MachineName,
				IsNormalizationChange = isNormalizationChange ? true : (bool?)null
			};
			return Hg.Default.Commit(Repository, ScrText.User.Name, summary.ToXmlString());
		}

		/// <summary>
		/// The project's text as it was at revision <paramref name="rev"/>. With
		/// <paramref name="throwIfRevNotCheckedOut"/> an <see cref="HgUnknownRevisionException"/> is
		/// thrown at once when the repository does not hold the revision (otherwise when its text is
		/// first read).
		/// </summary>
		public VersionedText GetVersion(string rev, bool throwIfRevNotCheckedOut)
		{
			if (throwIfRevNotCheckedOut)
				Hg.Default.GetRevision(Repository, rev);
			return new VersionedText(ScrText, rev);
		}

		/// <summary>
		/// The project's text as it was before <paramref name="revision"/>: at its first parent,
		/// or no text for the first revision.
		/// </summary>
		public IGetText GetParentVersion(HgRevision revision)
		{
			if (revision.ParentRevNumbers.Count == 0)
				return new EmptyIGetText();
			return GetVersion(revision.DefaultDiffRevision, false);
		}

		/// <summary>
		/// The text of a book, a chapter or verses: as it is now, or at this version's revision (for
		/// a book that a study-bible additions project does not hold itself, the base text with the
		/// revision's additions).
		/// </summary>
		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			if (rev == null)
				return ScrText.GetText(vref, singleChapter, doMapIn);
			if (additionsRevisionText != null && !ScrText.Settings.LocalBooksPresentSet.IsSelected(vref.BookNum))
				return additionsRevisionText.GetText(vref, singleChapter, doMapIn);
			return revisionText.GetText(vref, singleChapter, doMapIn);
		}

		/// <summary>
		/// Not raised: a version does not report changes (those of the project come through its
		/// write locks), so handlers are discarded.
		/// </summary>
		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			add { }
			remove { }
		}

		/// <summary>
		/// Makes the new project <paramref name="name"/> in folder <paramref name="dir"/> from a
		/// repository: the folder becomes an empty repository, <paramref name="pull"/> pulls the
		/// project's revisions into it (given the folder), its files are updated to the newest
		/// revision and the project is added to the collection. False (and no folder left) when the
		/// pull brought no project.
		/// </summary>
		public static bool PullNewProject(string name, Action<string> pull, string dir)
		{
			Directory.CreateDirectory(dir);
			try
			{
				Hg.Default.Init(dir);
				pull(dir);
				Hg.Default.Update(dir);
			}
			catch
			{
				Directory.Delete(dir, true);
				throw;
			}

			if (!File.Exists(Path.Combine(dir, ProjectSettingsAccess.ProjectSettings.fileName)))
			{
				Directory.Delete(dir, true);
				return false;
			}
			ScrTextCollection.Initialize(ScrTextCollection.SettingsDirectory, ScrTextCollection.PasswordProvider);
			return ScrTextCollection.Find(name) != null;
		}
	}
}
