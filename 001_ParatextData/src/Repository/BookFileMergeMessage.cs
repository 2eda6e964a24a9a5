using System;
using System.Collections.Generic;

namespace Paratext.Data.Repository
{
    /// <summary>
    /// A BookFileMergeMessage is a merge message that reports back name of book and file that was merged
    /// along with other data about the scrTexts involved in the merge.
    /// </summary>
    public class BookFileMergeMessage: MergeMessage
    {
        /// <summary>
        /// Name of scrText that had book file merged. NOTE: This name is obsolete and will not
        /// match any real ScrText by it's name!!!
        /// </summary>
        /// <remarks>Obsolete</remarks>
        public string ScrTextName;

        /// <summary>
        /// The number of conflicting paragraph revisions that could not be merged automatically
        /// </summary>
        public int ConflictCount;

        /// <summary>
        /// Flag indicating whether there are any problems other than conflicting revisions, such as
        /// mismatching footnote data, tables, or a missing stylesheet.
        /// </summary>
        public bool OtherProblems;

        /// <summary>
        /// Name of the other user whose changes were merged
        /// </summary>
        public string TheirName;

        /// <summary>
        /// List of books for which a two-way merge was tried because one or both users did not
        /// have a history database for the book.
        /// </summary>
        public List<string> TwoWayMergeBooks = new List<string>();
    }
}
