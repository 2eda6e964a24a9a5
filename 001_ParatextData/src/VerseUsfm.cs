/*
 * Pairs a verse reference with that verse's USFM text, as the ScrParser verse enumerations and
 * VerseTokens.ToVerseUsfm produce it.
 */
using SIL.Scripture;

namespace Paratext.Data
{
    public sealed class VerseUsfm
    {
        public VerseRef VerseRef;
        public readonly string Usfm;

        public VerseUsfm(VerseRef verseRef, string usfm)
        {
            VerseRef = verseRef;
            Usfm = usfm;
        }

        public override string ToString()
        {
            return VerseRef + " - " + Usfm;
        }

        public override int GetHashCode()
        {
            return VerseRef.GetHashCode();
        }

        /// <summary>
        /// Usfm strings must match exactly; the hash uses only the reference, which equal objects
        /// share.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is VerseUsfm && ((VerseUsfm)obj).VerseRef.Equals(VerseRef) && ((VerseUsfm)obj).Usfm == Usfm;
        }
    }
}
