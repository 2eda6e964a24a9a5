using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Paratext.Data.StudyBible;
using PtxUtils;

namespace Paratext.Data.Repository
{
    /// <summary>
    /// Caching for efficient access to StudyBibleAdditions.xml data in the SB project's hg repo.
    /// This cache supports fluid use of either caching a 1-to-1 repository to StudyBibleAdditions map,
    /// or caching individual book files, or both.  It also supports reading from a collection of
    /// individual book files if that is what is found to exist in the repo (as is true of the new
    /// server) or reading from the original monolithic StudyBibleAdditions.xml file (as is true
    /// of all local SB projects).
    /// </summary>
    public static class StudyBibleAdditionsFileCache
    {
        /// <summary>
        /// The maximum cache sizr is somewhat arbitrary, but it should be a decent amount, since we generally
        /// need to load one set of SB additions per Scripture book whenever we're dealing with a parallel corpus.
        /// The special key "-1" is used for cache entries that correspond to the monolithic StudyBibleAdditions.xml
        /// file.
        /// </summary>
        private static readonly WeakMRUCache<string, Dictionary<int, StudyBibleAdditions>> cachedStudyBibleAdditionsFiles =
            new WeakMRUCache<string, Dictionary<int, StudyBibleAdditions>>(10);

        /// <summary>
        /// Gets the study bible additions file content from the cache or from Hg at the given Hg rev.
        /// </summary>
        public static StudyBibleAdditions GetAdditions(VersionedText versionedText, string rev, int bookNum)
        {
            // The key joins revision and repository path, so equal revision ids in different
            // repositories never share an entry.
            var additionsByBook = cachedStudyBibleAdditionsFiles.Get(rev + "@" + versionedText.Repository,
                s => new Dictionary<int, StudyBibleAdditions>());

            StudyBibleAdditions result;
            
            // See if either the monolithic additions was cached, or the one that applies to this book.
            if (additionsByBook.TryGetValue(-1, out result) || additionsByBook.TryGetValue(bookNum, out result))
            {
                // We have the required content cached already.  Return it.
                return result;
            }

            // We don't have it cached...  See if we need it.
            bool isMonolithic = false;
            // The file layout is examined only while the entry is empty. Once any book is cached,
            // isMonolithic stays false, which holds because a monolithic entry is always found by
            // the -1 lookup above.
            if (!additionsByBook.Any())
            {
                // We don't know the type of SB project yet, so just check one time to see
                // if it's monolithic.
                isMonolithic = !Hg.Default.GetFilesAvailableAtRevision(versionedText.Repository, rev)
                    .Any(file => file.StartsWith("Additions/", StringComparison.Ordinal));
            }

            // No cache... Read the file out of Hg
            string content = "";

            // Yes, we really do need to use HG pipe mode for these reads.
            // It is what improves performance so much, especially when we need
            // to do a lot of file accesses.
            using (new EnableHgPipeMode())
                try
                {
                    if (isMonolithic)
                    {
                        content = Hg.Default.GetTextFileRevision(versionedText.Repository, rev, "StudyBibleAdditions.xml");
                    }
                    else
                    {
                        content = Hg.Default.GetTextFileRevision(versionedText.Repository, rev,
                            StudyBibleOperations.GetFilePath(bookNum));
                    }
                }
                catch (HgFileNotFoundException)
                {
                    // Ignore, not a big deal, we'll just return an empty StudyBibleAdditions.
                }

            // A missing file and an empty file both give an empty StudyBibleAdditions, and that
            // result is cached too, so the repository is not read again for that book.
            if (String.IsNullOrEmpty(content))
            {
                result = new StudyBibleAdditions();
            }
            else
            {
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(content)))
                {
                    result = Memento.Deserialize<StudyBibleAdditions>(ms);
                }
            }

            // A monolithic result is stored under -1, so later calls for every book at this
            // revision get it without another read.
            additionsByBook[isMonolithic ? -1 : bookNum] = result;
            return result;
        }
    }
}
