/*
 * Wraps an active write lock as a text lock on one book and chapter of a project, refusing any
 * write lock whose scope doesn't contain that chapter's project-text scope. Release calls go
 * straight to the wrapped write lock. Two instances are equal exactly when they wrap the same
 * write lock object, whatever book or chapter they name.
 */
using System;
using System.Linq;

namespace Paratext.Data
{
    public class ScrTextLock : ITextLock
    {
        #region Member Variables

        private readonly ScrText scrText;
        private readonly int bookNum;
        private readonly int chapterNum;
        private readonly WriteLock writeLock;

        #endregion

        #region Constructor

        public ScrTextLock(WriteLock writeLock, ScrText scrText, int bookNum, int chapterNum)
        {
            var newScope = WriteScope.ProjectText(scrText, bookNum, chapterNum);
            if (!writeLock.Scope.Contains(newScope))
            {
                throw new ArgumentException(
                    $"Writelock scope ({writeLock.Scope}) needs to contain new scope ({newScope}).");
            }

            // The scope test runs first, so an inactive lock whose scope is also wrong reports the
            // scope error.
            if (!writeLock.Active)
            {
                throw new ArgumentException(
                    $"The {writeLock.Scope} writelock needs to be active to make a ScrTextLock on {newScope}.");
            }

            #region Set member variables
            this.writeLock = writeLock;
            this.scrText = scrText;
            this.bookNum = bookNum;
            this.chapterNum = chapterNum;
            #endregion
        }

        #endregion

        #region ITextLock implementation
        public int BookNum => bookNum;
        public int ChapterNum => chapterNum;
        #endregion

        public WriteLock WriteLock => writeLock;

        public void Release()
        {
            writeLock.Release();
        }

        public void ReleaseAndNotify()
        {
            writeLock.ReleaseAndNotify(null);
        }

        #region Overridden from base class

        public override bool Equals(object obj)
        {
            return obj is ScrTextLock && ((ScrTextLock)obj).writeLock == writeLock;
        }

        public override int GetHashCode()
        {
            // The hash comes from the write lock alone, so any two instances that compare equal
            // also hash alike.
            return writeLock.GetHashCode();
        }

        #endregion
    }
}
