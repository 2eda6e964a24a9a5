using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using Paratext.Data;
using Paratext.Data.Repository;
using SIL.Scripture;

namespace Paratext.Repository
{
	/// <summary> Holds information about a given revision. Will lazy load to optimize. </summary>
	public sealed class RevisionChangeInfo
	{
		/// <summary>
		/// Lower-cased names of files whose changes are never recorded as revision changes; lookups
		/// lower-case the path first, so matching ignores case.
		/// </summary>
		private static readonly List<string> filesToIgnore;

		static RevisionChangeInfo()
		{
			filesToIgnore = new List<string>();
			filesToIgnore.Add("CheckingStatus.xml".ToLowerInvariant());
			filesToIgnore.Add("ProjectProgress.tsv".ToLowerInvariant());
			filesToIgnore.Add("unique.id".ToLowerInvariant());
		}

		readonly Dictionary<int, BookChanges> changesInBooks = new Dictionary<int, BookChanges>();

		readonly Dictionary<ProjectFileType, FileChange[]> changedFiles = new Dictionary<ProjectFileType, FileChange[]>();
		readonly VersionedText versionedText;
		readonly HgRevision revision;
		readonly IGetText revisionGetText;
		readonly IGetText parentGetText;
		readonly bool isMerge;

		/// <summary>
		/// Initializes a new instance of the <see cref="RevisionChangeInfo" /> class.
		/// </summary>
		/// <param name="versionedText"> </param>
		/// <param name="revision"> </param>
		/// <param name="revertedFiles">List of files that changed post-rev (have been undone)</param>
		public RevisionChangeInfo(VersionedText versionedText, HgRevision revision, List<RevertedFile> revertedFiles=null)
		{
			this.versionedText = versionedText;
			this.revision = revision;
			revisionGetText = versionedText.GetVersion(this.revision.Id);
			parentGetText = versionedText.GetParentVersion(revision);
			// More than one parent means the revision merged branches.
			isMerge = revision.ParentRevNumbers.Count > 1;

			foreach (var relFilePath in revision.AffectedFileNames)
			{
				string lower = relFilePath.ToLowerInvariant();
				if (filesToIgnore.Contains(lower))
					continue;

				// Matching here is exact and case-sensitive, unlike the ignore list above.
				bool wasUndone = (revertedFiles != null)
					&& revertedFiles.Exists(rf => rf.FileName == relFilePath);
				FileChange change = new FileChange(relFilePath, versionedText.ScrText.Settings, wasUndone);

				// Each file type's array grows by one per file, so a type with no changed files
				// has no key at all rather than an empty array.
				FileChange[] allFilesOfType;
				if (!changedFiles.TryGetValue(change.File.FileType, out allFilesOfType))
					allFilesOfType = new FileChange[1];
				else
					Array.Resize(ref allFilesOfType, allFilesOfType.Length + 1);
				allFilesOfType[allFilesOfType.Length - 1] = change;
				changedFiles[change.File.FileType] = allFilesOfType;

				// Only files that map to a book get an entry; the entry starts unloaded and its
				// verses are worked out on first request.
				if (change.File.BookNum > 0)
					changesInBooks[change.File.BookNum] = new BookChanges(change.File.BookNum);
			}
		}

		/// <summary> What is the revision? </summary>
		public HgRevision Revision { get { return revision; } }

		/// <summary>Gets FilesChanged dictionary by reference.</summary>
		public IEnumerable<KeyValuePair<ProjectFileType, FileChange[]>> FilesChanged
		{
			// The live dictionary is handed out, so callers see the arrays this instance holds.
			get { return changedFiles; }
		}

		/// <summary> Is this a merge revision? And does it need different treatment? </summary>
		public bool IsMerge { get { return isMerge; } }

		/// <summary> Does this revision include changes to the given project file type? </summary>
		public bool HasChange(ProjectFileType change)
		{
			return changedFiles.ContainsKey(change);
		}

		/// <summary> Some loop cases (searches and replaces) can be sped up by pre-loading certain things </summary>
		public void PrepareForLoadingAll()
		{
			// With two or fewer changed books the status query costs more than it saves.
			if (changesInBooks.Count <= 2)
				return; // we only care about performing this optimization if we mean to apply it to lots of books
			foreach (KeyValuePair<string, Paratext.Data.Repository.Hg.FileStatus> fileStatus in
				Hg.Default.GetStatuses(versionedText.Repository,
					revision.DefaultDiffRevision, revision.LocalRevisionNumber.ToString(), null))
			{
				int bookNum = versionedText.ScrText.Settings.GetBookNumberFromFilename(fileStatus.Key);
				BookChanges changes = GetCachedChangesForBook(bookNum);
				if (changes == null)
					continue; // we obviously can't do this for books that aren't "cached" in this revision

				// A removed book, or one whose status is the enum default, is marked loaded so no
				// verse-by-verse comparison runs for it.
				if (fileStatus.Value == Hg.FileStatus.Removed || fileStatus.Value == default(Hg.FileStatus))
				{
					changes.Status = fileStatus.Value;
					changes.Loaded = true; // the entire book has changed, so there are no individual verse changes to find.
				}
			}
		}
		/// <summary> Indicates whether a book has changed in a revision. </summary>
		public bool HasChangesInBook(int bookNum)
		{
			return changesInBooks.ContainsKey(bookNum);
		}

		/// <summary> Gets the cached (currently, loaded) changes. Returns </summary>
		/// <param name="bookNum"> The book num. </param>
		/// <returns> The BookChanges object in question.  Null, if this isn't current stored by this RevisionChangeInfo </returns>
		public BookChanges GetCachedChangesForBook(int bookNum)
		{
			BookChanges result;
			changesInBooks.TryGetValue(bookNum, out result);
			return result;
		}

		/// <summary> Gets the changes for the book, by lazy loading updates. </summary>
		/// <param name="bookNum"> The book num. </param>
		/// <returns> The BookChanges object in question.  Null, if there were no changes </returns>
		public BookChanges GetChangesForBook(int bookNum)
		{
			BookChanges changes;
			changesInBooks.TryGetValue(bookNum, out changes);
			// Verse differences are computed only once per book; Loaded stops a repeat.
			if (changes != null && !changes.Loaded)
				CalculateModifications(changes);
			return changes;
		}

		/// <summary>
		/// Applies SecurityElement.Escape to the text inside vern tags.
		/// </summary>
		internal static string EscapeVernacularText(string text)
		{
			int pos = 0;
			int start;
			StringBuilder sb = new StringBuilder();
			while ((start = text.IndexOf("<vern>", pos, StringComparison.OrdinalIgnoreCase)) >= 0)
			{
				// Skips past "<vern>" (6 characters) so the opening tag is copied unescaped.
				start += 6;
				sb.Append(text.Substring(pos, start - pos));
				// A "<vern>" with no closing "</vern>" leaves end at -1 and the Substring call
				// throws.
				int end = text.IndexOf("</vern>", start, StringComparison.OrdinalIgnoreCase);
				sb.Append(SecurityElement.Escape(text.Substring(start, end - start)));
				// Copies the 7-character "</vern>" tag through as is.
				sb.Append(text.Substring(end, 7));
				pos = end + 7;
			}

			if (pos < text.Length)
				sb.Append(text.Substring(pos, text.Length - pos));

			return sb.ToString();
		}

		void CalculateModifications(BookChanges changes)
		{
			// Set first so that an early return for an added or removed book still counts as
			// loaded.
			changes.Loaded = true;

			ILookup<VerseRef, VerseUsfm> latest = GetVerseList(changes.Number, revisionGetText);
			ILookup<VerseRef, VerseUsfm> parent = GetVerseList(changes.Number, parentGetText);

			// A book with no verses now is reported as removed even if the parent had verses.
			if (latest.Count == 0)
			{
				// Completely empty or deleted
				changes.Status = Hg.FileStatus.Removed;
				return;
			}

			if (parent.Count == 0)
			{
				// If the parent has no verses, the book previously didn't exist.
				changes.Status = Hg.FileStatus.Added;
				return;
			}

			changes.Status = Hg.FileStatus.Modified;
			foreach (VerseUsfm revisionUsfm in latest.SelectMany(group => group))
			{
				VerseRef verse = revisionUsfm.VerseRef;
				{
					if (!parent.Contains(verse))
						changes.AddVerseChangedInChapter(ChapterNum(verse), verse.VerseNum);
					else
					{
						// A verse can appear more than once; it counts as changed only if no
						// parent copy has the same USFM.
						if (parent[verse].All(vu => vu.Usfm != revisionUsfm.Usfm))
							changes.AddVerseChangedInChapter(ChapterNum(verse), verse.VerseNum);
					}
				}
			}
			// This is necessary to make sure we catch the verses removed from the book
			foreach (VerseUsfm parentVerseUsfm in parent.SelectMany(group => group))
			{
				VerseRef verse = parentVerseUsfm.VerseRef;
				if (!latest.Contains(verse))
					changes.AddVerseChangedInChapter(ChapterNum(verse), verse.VerseNum);
			}
		}

		private ILookup<VerseRef, VerseUsfm> GetVerseList(int bookNum, IGetText getText)
		{
			// Verse 0 of chapter 1 asks for the whole book text.
			string text = getText.GetText(new VerseRef(bookNum, 1, 0), false, true);
			return versionedText.ScrText.Parser.VerseUsfm(text, bookNum, false).ToLookup(vu => vu.VerseRef);
		}

		static int ChapterNum(VerseRef vref)
		{
			// Material before chapter 1 (chapter 0) is filed under chapter 1.
			return vref.ChapterNum < 1 ? 1 : vref.ChapterNum;
		}
	}

	/// <summary>
	/// Identifies whether a file has been changed in a revision, and whether that change
	/// has been undone.
	/// </summary>
	public struct FileChange
	{
		/// <summary>
		/// Classification of the file kind.
		/// </summary>
		public readonly ProjectFileClassifier File;
		/// <summary>
		/// True if this file's changes were undone.
		/// </summary>
		public readonly bool WasUndone;

		/// <summary>
		/// Initializes a new instance of the <see cref="FileChange"/> struct.
		/// </summary>
		/// <param name="relFilePath">The relative file path.</param>
		/// <param name="settings">The settings.</param>
		/// <param name="wasUndone">if set to <c>true</c> this file was changed post-revision (undone)</param>
		public FileChange(string relFilePath, ProjectSettingsAccess.ProjectSettings settings, bool wasUndone)
		{
			WasUndone = wasUndone;
			// The struct keeps only the classification, not the path.
			File = ProjectFileClassifier.Get(relFilePath, settings, true);
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return File.FileType.ToLocalizedString();
		}
	}
}
