/*
 * Describes what one repository revision changed. The constructor sorts the revision's affected
 * files by project file type and records which books were touched; the verse-level differences for
 * a book are computed only when that book is first requested. Text accessors for the revision and
 * its parent are kept for the lifetime of the object. GetChangesForBook diffs a book's verses
 * between those two accessors and caches the result in the book's BookChanges entry.
 * PrepareForLoadingAll can be called first to set book statuses from a single status query, so
 * that removed or unchanged books skip the verse diff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using Paratext.Data.ProjectSettingsAccess;
using SIL.Scripture;

namespace Paratext.Data.Repository
{
    /// <summary>
    /// Information about a change contained in a revision.
    /// </summary>
    public sealed class RevisionChangeInfo
    {
        /// <summary>
        /// Lower-cased names of files skipped when listing a revision's changes. The constructor
        /// lower-cases each path before the lookup, so matching ignores case, but it compares
        /// against the whole relative path.
        /// </summary>
        private static readonly List<string> filesToIgnore = new List<string>();

        private readonly VersionedText versionedText;
        private readonly HgRevision revision;
        /// <summary>
        /// Keyed by book number. Entries are created unloaded in the constructor and filled on
        /// demand.
        /// </summary>
        private readonly Dictionary<int, BookChanges> changesInBooks = new Dictionary<int, BookChanges>();
        /// <summary>
        /// Each array grows by one element every time another file of the same type is seen.
        /// </summary>
        private readonly Dictionary<ProjectFileType, FileChange[]> changedFiles = new Dictionary<ProjectFileType, FileChange[]>();
        private readonly IGetText revisionGetText;
        private readonly IGetText parentGetText;
        private readonly bool isMerge;

        static RevisionChangeInfo()
        {
            filesToIgnore.Add("CheckingStatus.xml".ToLowerInvariant());
            filesToIgnore.Add("ProjectProgress.tsv".ToLowerInvariant());
            filesToIgnore.Add("unique.id".ToLowerInvariant());
        }

        public RevisionChangeInfo(VersionedText versionedText, HgRevision revision,
            List<RevertedFile> revertedFiles = null)
        {
            this.versionedText = versionedText;
            this.revision = revision;
            // Accessors for the revision and its parent are fetched once here and reused by every
            // later book diff.
            this.revisionGetText = versionedText.GetVersion(this.revision.Id, false);
            this.parentGetText = versionedText.GetParentVersion(revision);
            // A revision with more than one parent counts as a merge; for example, two parent
            // numbers gives true.
            isMerge = revision.ParentRevNumbers.Count > 1;

            foreach (string relFilePath in revision.AffectedFileNames)
            {
                if (filesToIgnore.Contains(relFilePath.ToLowerInvariant()))
                    continue;

                // Is this file in the reverted list?
                bool wasUndone = revertedFiles != null &&
                                 revertedFiles.Exists(rf => rf.FileName == relFilePath);

                // Classification uses the project settings to decide the file type and the book
                // number.
                var fc = new FileChange(relFilePath, versionedText.ScrText.Settings, wasUndone);
                // The array for a type is rebuilt one slot longer for each extra file. The first
                // file gets a new one-element array, a second file copies into a two-element
                // array, and the new change always goes into the last slot.
                if (!changedFiles.TryGetValue(fc.File.FileType, out var existing))
                    existing = new FileChange[1];
                else
                    Array.Resize(ref existing, existing.Length + 1);
                existing[existing.Length - 1] = fc;
                changedFiles[fc.File.FileType] = existing;

                // Only files that belong to a book (book number above zero) get an entry. A second
                // file for the same book replaces the entry with a fresh, still unloaded one.
                if (fc.File.BookNum > 0)
                    changesInBooks[fc.File.BookNum] = new BookChanges(fc.File.BookNum);
            }
        }

        public HgRevision Revision
        {
            get { return revision; }
        }

        public IEnumerable<KeyValuePair<ProjectFileType, FileChange[]>> FilesChanged
        {
            get { return changedFiles; }
        }

        public bool IsMerge
        {
            get { return isMerge; }
        }

        public bool HasChange(ProjectFileType change)
        {
            return changedFiles.ContainsKey(change);
        }

        /// <summary>
        /// The changed book diff isn't efficient by itself.  It calls GetStatus on every file twice for each book changed.
        /// If we are typically going to need to update all the change boxes then we should call this first.  It will only
        /// diff a version against the parent once.  Then the individual updates will use the cached information rather
        /// than calling getstatus again.
        /// </summary>
        public void PrepareForLoadingAll()
        {
            // With two or fewer changed books the bulk status query is skipped, and each book is
            // diffed individually when it is asked for.
            if (changesInBooks.Count <= 2) return;

            Dictionary<string, Hg.FileStatus> statuses = Hg.Default.GetStatuses(versionedText.Repository,
                revision.DefaultDiffRevision,
                revision.LocalRevisionNumber.ToString());

            foreach (var entry in statuses)
            {
                var bookNum = versionedText.ScrText.Settings.GetBookNumberFromFilename(entry.Key);
                // A status for a file whose book was not changed in this revision finds no entry
                // and is ignored.
                var changes = GetCachedChangesForBook(bookNum);

                if (changes != null)
                {
                    // Only Removed and Clean statuses mark a book as loaded. Other statuses leave
                    // it unloaded, so GetChangesForBook still computes per-verse changes for it.
                    if (entry.Value == Hg.FileStatus.Removed || entry.Value == Hg.FileStatus.Clean)
                    {
                        changes.Status = entry.Value;
                        changes.Loaded = true;
                    }
                }
            }
        }

        public bool HasChangesInBook(int bookNum)
        {
            return changesInBooks.ContainsKey(bookNum);
        }

        /// <summary>
        /// Returns the entry as it stands, loaded or not, or null when the book had no change.
        /// </summary>
        public BookChanges GetCachedChangesForBook(int bookNum)
        {
            changesInBooks.TryGetValue(bookNum, out BookChanges changes);
            return changes;
        }

        public BookChanges GetChangesForBook(int bookNum)
        {
            // Computes the verse diff at most once per book. A book not touched by this revision
            // returns null.
            if (changesInBooks.TryGetValue(bookNum, out BookChanges changes) && !changes.Loaded)
                CalculateModifications(changes);
            return changes;
        }

        /// <summary>
        /// Copies the text unchanged except for the content between each &lt;vern&gt; and
        /// &lt;/vern&gt; pair, matched case-insensitively, which is XML-escaped; the tags
        /// themselves are kept. For example, 'a&lt;vern&gt;x&amp;y&lt;/vern&gt;b' becomes
        /// 'a&lt;vern&gt;x&amp;amp;y&lt;/vern&gt;b'.
        /// </summary>
        public static string EscapeVernacularText(string text)
        {
            int index = 0, vernStart;
            var bldr = new StringBuilder();
            while ((vernStart = text.IndexOf("<vern>", index, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                vernStart += "<vern>".Length;
                bldr.Append(text.Substring(index, vernStart - index));
                int vernEnd = text.IndexOf("</vern>", vernStart, StringComparison.OrdinalIgnoreCase);
                bldr.Append(SecurityElement.Escape(text.Substring(vernStart, vernEnd - vernStart)));
                // Seven is the length of </vern>, so the closing tag is copied in its original
                // case and scanning resumes just after it.
                bldr.Append(text.Substring(vernEnd, 7));
                index = vernEnd + 7;
            }

            if (index < text.Length)
                bldr.Append(text.Substring(index, text.Length - index));

            return bldr.ToString();
        }

        private void CalculateModifications(BookChanges changes)
        {
            // Marked loaded first so the result is cached even when an early return below sets
            // only the status.
            changes.Loaded = true;
            ILookup<VerseRef, VerseUsfm> revisionVerses = GetVerseList(changes.Number, revisionGetText);
            ILookup<VerseRef, VerseUsfm> parentVerses = GetVerseList(changes.Number, parentGetText);

            // No verses in the revision means the book was removed, and no verses in the parent
            // means it was added. Only when both sides have verses is a verse-by-verse comparison
            // needed.
            if (revisionVerses.Count == 0)
            {
                changes.Status = Hg.FileStatus.Removed;
                return;
            }

            if (parentVerses.Count == 0)
            {
                changes.Status = Hg.FileStatus.Added;
                return;
            }

            changes.Status = Hg.FileStatus.Modified;
            DoComparison(changes, revisionVerses, parentVerses);
        }

        private void DoComparison(BookChanges changes, ILookup<VerseRef, VerseUsfm> revisionVerses,
            ILookup<VerseRef, VerseUsfm> parentVerses)
        {
            // We need to re-compare all verses to catch verses where the verse ref is equal but the usfm is different.
            foreach (VerseUsfm revisionUsfm in revisionVerses.SelectMany(group => group))
            {
                VerseRef revisionTrimmed = revisionUsfm.VerseRef;
                // A verse counts as changed when its reference is absent from the parent, or when
                // none of the parent's entries for that reference has identical USFM.
                if (!parentVerses.Contains(revisionTrimmed))
                    changes.AddVerseChangedInChapter(ChapterNum(revisionTrimmed), revisionTrimmed.VerseNum);
                else if (parentVerses[revisionTrimmed].All(vu => vu.Usfm != revisionUsfm.Usfm))
                    changes.AddVerseChangedInChapter(ChapterNum(revisionTrimmed), revisionTrimmed.VerseNum);
            }

            // This second pass catches verses that exist only in the parent. Verses present on
            // both sides were already handled by the first pass and are not added again here.
            foreach (VerseUsfm parentUsfm in parentVerses.SelectMany(group => group))
            {
                VerseRef parentTrimmed = parentUsfm.VerseRef;
                if (!revisionVerses.Contains(parentTrimmed))
                    changes.AddVerseChangedInChapter(ChapterNum(parentTrimmed), parentTrimmed.VerseNum);
            }
        }

        private ILookup<VerseRef, VerseUsfm> GetVerseList(int bookNum, IGetText getText)
        {
            // Requests text starting at chapter 1, verse 0 of the book. The parsed verses are
            // grouped by reference, so repeated references keep all their entries.
            var usfmBook = getText.GetText(new VerseRef(bookNum, 1, 0), false, true);
            return versionedText.ScrText.Parser.VerseUsfm(usfmBook, bookNum, false)
                .ToLookup(vu => vu.VerseRef);
        }

        /// <summary>
        /// Verses with a chapter number below 1 are reported under chapter 1.
        /// </summary>
        private static int ChapterNum(VerseRef vref)
        {
            return Math.Max(1, vref.ChapterNum);
        }
    }

    /// <summary>
    /// Pairs a changed file's classification with whether it was reverted. ToString shows the
    /// localized name of the file type.
    /// </summary>
    public struct FileChange
    {
        public readonly ProjectFileClassifier File;
        public readonly bool WasUndone;

        public FileChange(string relFilePath, ProjectSettings settings, bool wasUndone)
        {
            WasUndone = wasUndone;
            File = ProjectFileClassifier.Get(relFilePath, settings, true);
        }

        public override string ToString()
        {
            return File.FileType.ToLocalizedString();
        }
    }
}
