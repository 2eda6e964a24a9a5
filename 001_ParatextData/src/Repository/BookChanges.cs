using System.Collections.Generic;
using System.Linq;
using static Paratext.Data.Repository.Hg;
using PtxUtils;

namespace Paratext.Data.Repository
{
    /// <summary>
    /// Tracks changed verses per chapter for one book; safe to share across threads.
    /// </summary>
    public sealed class BookChanges
    {
        /// <summary>
        /// ctor
        /// Initializes a new instance of the BookChanges class
        /// </summary>
        /// <param name="bookNumber">book identifier</param>
        public BookChanges(int bookNumber)
        {
            // Book numbers are narrowed to short. Chapter and verse numbers are narrowed the same
            // way in every method, so lookups must use the same cast.
            Number = (short)bookNumber;
            Status = FileStatus.Clean;
        }

        /// <summary>
        /// Gets book number
        /// </summary>
        public readonly short Number;

        /// <summary>
        /// Gets or sets file status for the book
        /// </summary>
        public FileStatus Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the changes have been checked/loaded for this book
        /// </summary>
        public bool Loaded { get; set; }

        /// <summary>
        /// Dictionary of chapters which have changes, indexed by chapter number.
        /// </summary>
        private readonly Dictionary<short, HashSet<short>> versesChangedInChapter = new Dictionary<short, HashSet<short>>();

        /// <summary>
        /// Gets the total number of verses changed in this book
        /// </summary>
        public int TotalVersesChanged
        {
            get
            {
                lock (syncObject)
                    return versesChangedInChapter.Values.Sum(versesChanged => versesChanged.Count);
            }
        }

        /// <summary>
        /// Gets the string containing all the chapters in this book which have changes.
        /// </summary>
        public string ChapterChangedString
        {
            get
            {
                lock (syncObject)
                {
                    // With no changed chapters the summary is the empty string.
                    if (versesChangedInChapter.Count == 0)
                        return "";

                    // Chapter keys come out of the dictionary in no guaranteed order; the range
                    // string is built from whatever set of chapters exists, for example chapters
                    // 1, 2, 3 and 5 as one range plus a single.
                    return ListUtils.CreateRangeString(versesChangedInChapter.Keys.Select(c => (int)c), c => c.ToString());
                }
            }
        }

        public bool ChapterHasChange(int chapter)
        {
            // Delivered scripture texts can have no text in them whatsoever, not even the SEP
            // marker, so don't assume there's always an entry for chapter 1.
            lock (syncObject)
                return versesChangedInChapter.ContainsKey((short)chapter);
        }

        public bool VerseInChapterHasChange(int chapter, int verse)
        {
            lock (syncObject)
            {
                if (versesChangedInChapter.TryGetValue((short)chapter, out HashSet<short> versesChanged))
                    return versesChanged.Contains((short)verse);
            }
            return false;
        }

        /// <summary>
        /// Add the verse to the list of modified verses in this book.
        /// </summary>
        public void AddVerseChangedInChapter(int chapter, int verse)
        {
            lock (syncObject)
            {
                // First verse seen in a chapter creates its set. A chapter key never exists with
                // an empty set, so ChapterHasChange is true only once a verse was added.
                if (!versesChangedInChapter.TryGetValue((short)chapter, out HashSet<short> versesChanged))
                    versesChangedInChapter[(short)chapter] = versesChanged = new HashSet<short>();

                // HashSet ignores duplicates, so recording the same verse twice does not raise
                // TotalVersesChanged.
                versesChanged.Add((short)verse);
            }
        }

        /// <summary>
        /// Guards versesChangedInChapter. Every read and write of the dictionary or its sets takes
        /// this lock, because a caller could otherwise enumerate one set while another thread adds
        /// to it.
        /// </summary>
        private object syncObject = new object();
    }
}
