/*
 * Compares UsfmModify objects by deferring to their own Equals and GetHashCode, with two nulls
 * counted as equal.
 */
using System.Collections.Generic;
using Paratext.Data.StudyBible;

namespace Paratext.Data.Repository.Mergers
{
    public class UsfmModifyEqualityComparer : IEqualityComparer<UsfmModify>
    {
        public bool Equals(UsfmModify x, UsfmModify y)
        {
            if (x == null && y == null)
                return true;

            // A null x paired with a non-null y is unequal; a null y is left to UsfmModify.Equals.
            return x != null && x.Equals(y);
        }
        public int GetHashCode(UsfmModify obj)
        {
            return obj.GetHashCode();
        }
    }
}
