using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PtxUtils;
using SIL.Extensions;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{

    /// <summary>
    /// Provides merged USFM for a StudyBible that has both a base scripture and outlines (introductions, notes, etc.).
    /// This class caches the merged USFM and updates the cache when changes are made.
    /// </summary>
    public class StudyBibleMergedUsfmProvider
    {
        private ScrText _scrText;
        private bool _forFindReplace;
        private readonly Dictionary<int, string> _usfmCache = new Dictionary<int, string>();
        private readonly object _usfmCacheLock = new object();
        private static readonly WeakMRUCache<string, StudyBibleMergedUsfmProvider> _cache =
            new WeakMRUCache<string, StudyBibleMergedUsfmProvider>();

        private StudyBibleMergedUsfmProvider(ScrText scrText, bool forFindReplace = false)
        {
            // A merged study bible is unwrapped so that text, settings and additions come from its
            // underlying project.
            _scrText = scrText is MergedStudyBible merged ? merged.OriginalScrText : scrText;
            _forFindReplace = forFindReplace;
            WriteLockManager.Default.AddChangeListener(ChangeListener, true, new WriteScope(),
                WriteLockManager.ListenerScopeTypes.Overlaps, false);
        }

        /// <summary>
        /// Returns the StudyBibleMergedUsfmProvider for the specified ScrText, including additions.
        /// forFindReplace: specifies that the usfm being obtained will be used for find/replace and therefore
        ///    includes special markup for indicating which parts are aded by the outlines and whether notes
        ///    appear as markers ([...]) or callers.
        /// </summary>
        public static StudyBibleMergedUsfmProvider Get(ScrText scrText, bool forFindReplace = false)
        {
            // The key includes forFindReplace because find/replace output carries extra markup and
            // must not share a cache entry with the plain merged text.
            string key = scrText.Guid + $"_{forFindReplace}";
            return _cache.Get(key, (k) => new StudyBibleMergedUsfmProvider(scrText, forFindReplace));
        }

        /// <summary>
        /// Gets the merged usfm for the book of the verse reference, or only for its chapter.
        /// Books present locally in the project are returned without merging.
        /// </summary>
        /// <param name="vref">VerseRef indicating the book and chapter.</param>
        /// <param name="singleChapter">If true, only returns the usfm for the chapter that is marked by the vref chapter number.</param>
        /// <param name="doMapIn">True to perform mappings of characters and markers to standard USFM.</param>
        public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
        {
            if (_scrText.Settings.LocalBooksPresentSet.IsSelected(vref.BookNum))
                return _scrText.GetText(vref, singleChapter, doMapIn);

            lock (_usfmCacheLock)
            {
                // Cache keys: a whole book is keyed by its book number, a single chapter by book *
                // 1000 + chapter, e.g. book 40 chapter 5 gives 40005. Chapters are assumed below
                // 1000 so the two kinds never collide.
                var key = singleChapter ? vref.BookNum * 1000 + vref.ChapterNum : vref.BookNum;
                if (_usfmCache.TryGetValue(key, out string text))
                    return text;

                // The whole book is always fetched and merged, even for a single chapter, because
                // additions are applied over the book and the result is then split into
                // per-chapter cache entries.
                text =_scrText.GetText(vref, false, doMapIn);
                var mergedText = GetMergedText(_scrText, text, _scrText.StudyBibleOperations.ConnectedAdditions,
                    vref.BookNum, false, true, _forFindReplace);
                CacheMergedUsfm(vref.BookNum, mergedText);

                // If the merge returned null or the usfm could not be split into chapters, a
                // chapter key has no entry and an empty string is returned.
                return _usfmCache.TryGetValue(key, out string value) ? value : "";
            }
        }

        /// <summary>
        /// Adds the outline text to the base scripture USFM for study bibles.
        /// </summary>
        /// <param name="scrText">Translation or base scripture project.</param>
        /// <param name="usfm">Base scripture USFM (or translation).</param>
        /// <param name="additions">Additions to add, possibly limited by book and/or chapter filter.</param>
        /// <param name="bookNum">Bible book number of the text and additions.</param>
        /// <param name="singleChapter">If true, only returns the usfm for the chapter that is marked by the vref chapter number.</param>
        /// <param name="ignoreErrors">True to ignore errors, so as to get all the additions to the usfm possible.</param>
        /// <param name="forFindReplace">
        /// True to get the merged usfm in a format that is useful for find/replace.
        /// Includes special markup for indicating which parts are added by the outlines and whether notes have a marker [...] or a caller.
        /// </param>
        public static string GetMergedText(ScrText scrText, string usfm, IEnumerable<UsfmModify> additions, int bookNum, bool singleChapter,
            bool ignoreErrors = false, bool forFindReplace = false)
        {
            var usfmModifier = new UsfmModifier(scrText, additions)
            {
                ApplyDisconnectedItems = false,
                AddUsfm = true,
                AddSidebar = true,
                AddParagraph = true,
                HideParagraph = true,
                ReplaceParagraph = true,
                HideNote = true,
                ReplaceNote = true,
                MarkAddedReplacedParagraphs = forFindReplace,
                MarkReplacedNotes = forFindReplace
            };

            if (ignoreErrors)
            {
                usfmModifier.Failure += (UsfmModify modify, VerseTokens tokens, string errorString, ref bool handled, ref bool success) =>
                {
                    // Marking the failure handled lets the modifier continue, so as many additions
                    // as possible are applied.
                    handled = true;
                    // probably can't (or shouldn't) insert additions here, only note/paragraph content but not the marker.
                    if (!tokens.Tokens.Any(t => t.Type == UsfmTokenType.Text && !string.IsNullOrEmpty(t.Text)))
                    {
                        Trace.TraceWarning(
                            $"Could not insert addition in {scrText.Name} {tokens.VerseRef}: {errorString}\n" +
                            $"Guid: {modify.Guid}, Content: {modify.UsfmContent}");
                        return;
                    }

                    // The additions list is filtered to the failing addition's own chapter so the
                    // report shows the additions that apply there.
                    var vref = modify.Attachment.GetVerseRef(scrText);
                    var list = usfmModifier.GetFilteredAdditions(vref.BookNum, vref.ChapterNum).ToList();
                    StudyBibleUtils.ReportStudyBibleException(scrText, singleChapter, vref, list, modify, errorString, tokens);
                };
            }

            // Leading whitespace produced by additions placed before the first marker is trimmed.
            return usfmModifier.Apply(usfm, bookNum, singleChapter).TrimStart();
        }

        private void ChangeListener(WriteLock writeLock, WriteScope writeScope)
        {
            if (writeScope.Project == null)
                return;

            // Writes to this project clear the cache only for a whole-project write, the additions
            // file or the book names; other files in the project do not affect the merged output.
            if (writeScope.Project.Guid == _scrText.Guid)
            {
                // clear the cache if the entire project is written to or if StudyBibleAdditions.xml or BookNames.xml is written to.
                if (writeScope.ContainsEntireProject() || writeScope.LastPathPart == "StudyBibleAdditions.xml" ||
                    writeScope.LastPathPart == "BookNames.xml")
                {
                    ClearUsfmCache(0);
                }

                return;
            }

            // Writes to the base scripture project also invalidate the cache because merged text
            // is built from the base text.
            var baseScrText = _scrText.Settings.TranslationInfo.BaseScrText;
            if (writeScope.Project != baseScrText)
                return; // ignore changes to other projects

            // clear the cache if base scripture project text is written to or if BookNames.xml is written to.
            if (writeScope.ContainsEntireProject() || writeScope.Overlaps(WriteScope.ProjectText(baseScrText)) ||
                writeScope.LastPathPart == "BookNames.xml")
            {
                ClearUsfmCache(0);
            }
        }

        /// <summary>
        /// Replaces all entries for a book, the whole-book entry and every chapter entry, so stale
        /// chapters from an earlier merge cannot remain.
        /// </summary>
        private void CacheMergedUsfm(int bookNum, string usfm)
        {
            // remove related entries from the cache
            ClearUsfmCache(bookNum);

            if (usfm == null)
                return;

            lock (_usfmCacheLock)
            {
                // add the whole book entry to the cache
                _usfmCache[bookNum] = usfm;

                // try to split the usfm into chapters and add cache for each chapter.
                if (!ScrText.TrySplitIntoChapters(usfm, out var chapterUsfms))
                    return;

                // Item i of the split is chapter i (item 0 the heading, which goes with chapter 1).
                for (int i = 1; i < chapterUsfms.Count; i++)
                {
                    int chapterKey = bookNum * 1000 + i;
                    _usfmCache[chapterKey] = _scrText.ProcessBookOrChapterText(usfm, chapterUsfms, true, i);
                }
            }
        }

        private void ClearUsfmCache(int bookNum)
        {
            lock (_usfmCacheLock)
            {
                // Zero means clear every entry, since no book has number 0.
                if (bookNum == 0)
                {
                    _usfmCache.Clear();
                    return;
                }
                // Matches the whole-book key and every chapter key of this book, since bookNum *
                // 1000 + chapter divided by 1000 gives bookNum.
                _usfmCache.RemoveAll(kvp => kvp.Key == bookNum || kvp.Key / 1000 == bookNum);
            }
        }
    }
}
