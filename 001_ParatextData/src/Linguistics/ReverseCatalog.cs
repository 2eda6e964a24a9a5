/*
 * Builds a reverse index from a Catalog that maps each entry, by SeqId, to the ascending verse
 * indexes where it occurs. When the catalog has an Origin, it also maps each entry to the distinct
 * origin entries that its derived instances came from. Lookups read these prebuilt arrays
 * directly. Static helpers merge sorted verse-id arrays to count or compute intersections, unions
 * and differences, and they depend on both inputs being in ascending order.
 */
namespace Paratext.Data.Linguistics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ReverseCatalog
    {
        readonly Catalog catalog;
        /// <summary>
        /// Indexed by Entry.SeqId; each row lists verse indexes in ascending order without repeats.
        /// </summary>
        readonly int[][] entryVerses;
        /// <summary>
        /// Assigned only when catalog.Origin is not null; otherwise it stays null.
        /// </summary>
        readonly List<Entry>[] originEntries;

        public ReverseCatalog (Catalog catalog)
        {
            this.catalog = catalog;
            // Holds the last verse recorded for each entry, so an entry that occurs several times
            // in one verse is listed once; the -1 start lets verse 0 be added.
            int[] lastAdded = new int[catalog.Entries.Count];
            for (int i = 0; i < lastAdded.Length; i++)
            {
                lastAdded[i] = -1;
            }
            List<int>[] list = new List<int>[catalog.Entries.Count];
            for (int i = 0; i < list.Length; i++)
            {
                list[i] = new List<int>();
            }
            // Verses are visited in increasing order, so every per-entry list comes out sorted, as
            // the merge helpers need.
            for (int i = 0; i < catalog.Corpus.Verses.Count; i++)
            {
                foreach (Instance inst in catalog.GetVerseInstances(i))
                {
                    // Example: an entry seen twice in verse 5 adds 5 and sets lastAdded to 5 the
                    // first time; the second time 5 > 5 is false, so it is skipped.
                    if (i > lastAdded[inst.Entry.SeqId])
                    {
                        list[inst.Entry.SeqId].Add(i);
                        lastAdded[inst.Entry.SeqId] = i;
                    }
                }
            }
            entryVerses = new int[catalog.Entries.Count][];
            for (int i = 0; i < entryVerses.Length; i++)
            {
                entryVerses[i] = list[i].ToArray();
            }
            if (catalog.Origin != null)
            {
                List<Entry>[] foundList = new List<Entry>[catalog.Entries.Count];
                for (int i = 0; i < foundList.Length; i++)
                {
                    foundList[i] = new List<Entry>();
                }
                for (int i = 0; i < catalog.Corpus.Verses.Count; i++)
                {
                    foreach (Instance inst in catalog.GetVerseInstances(i))
                    {
                        // Only derived instances contribute, and the Contains check keeps each
                        // origin entry once per entry.
                        if (inst is DerivedInstance)
                        {
                            DerivedInstance derivedInst = inst as DerivedInstance;
                            if (!foundList[inst.Entry.SeqId].Contains(derivedInst.OriginInstance.Entry))
                            {
                                foundList[inst.Entry.SeqId].Add(derivedInst.OriginInstance.Entry);
                            }
                        }
                    }
                }
                originEntries = foundList;
            }
        }

        public int[] LookupItemVerseSeqIds (Entry entry)
        {
            return (entryVerses[entry.SeqId]);
        }

        /// <summary>
        /// Returns an empty array when the catalog has no entry for the item.
        /// </summary>
        public int[] LookupItemVerseSeqIds (Item item)
        {
            Entry e = catalog.GetEntryByItem(item);
            if (e != null)
            {
                return (LookupItemVerseSeqIds(e));
            }
            return (new int[] { });
        }

        public List<Entry> LookupItemOriginEntries (Entry entry)
        {
            return (originEntries[entry.SeqId]);
        }

        /// <summary>
        /// Walks both sorted arrays in one pass with bi only moving forward. Example: A={1,3,5} and
        /// B={3,4,5} match 3 and then 5, giving 2.
        /// </summary>
        public static int CountIntersections (int[] vsidsA, int[] vsidsB)
        {
            int count = 0;
            int bi = 0;
            for (int ai = 0; ai < vsidsA.Length; ai++)
            {
                while (bi < vsidsB.Length && vsidsB[bi] < vsidsA[ai])
                {
                    bi++;
                }
                // Once B is used up, no later value of A can match, so the loop stops early.
                if (bi >= vsidsB.Length)
                {
                    break;
                }
                if (vsidsB[bi] == vsidsA[ai])
                {
                    count++;
                }
            }
            return (count);
        }

        public static int[] Intersection (int[] vsidsA, int[] vsidsB)
        {
            // Sized to A's length, the largest result possible, and later trimmed to count.
            int[] intersection = new int[vsidsA.Length];
            int count = 0;
            int bi = 0;
            for (int ai = 0; ai < vsidsA.Length; ai++)
            {
                while (bi < vsidsB.Length && vsidsB[bi] < vsidsA[ai])
                {
                    bi++;
                }
                if (bi >= vsidsB.Length)
                {
                    break;
                }
                if (vsidsB[bi] == vsidsA[ai])
                {
                    intersection[count++] = vsidsA[ai];
                }
            }
            int[] intersectionVsids = new int[count];
            Array.Copy(intersection, intersectionVsids, count);
            return (intersectionVsids);
        }

        /// <summary>
        /// Sorted merge where equal values are written once by advancing both indexes. Example:
        /// A={1,3} and B={2,3} give {1,2,3}.
        /// </summary>
        public static int[] Union (int[] vsidsA, int[] vsidsB)
        {
            int[] union = new int[vsidsA.Length + vsidsB.Length];
            int count = 0;
            int ai = 0;
            int bi = 0;
            while (ai < vsidsA.Length || bi < vsidsB.Length)
            {
                if (ai >= vsidsA.Length)
                {
                    union[count++] = vsidsB[bi++];
                }
                else if (bi >= vsidsB.Length)
                {
                    union[count++] = vsidsA[ai++];
                }
                else if (vsidsA[ai] > vsidsB[bi])
                {
                    union[count++] = vsidsB[bi++];
                }
                else if (vsidsA[ai] < vsidsB[bi])
                {
                    union[count++] = vsidsA[ai++];
                }
                else
                {
                    union[count++] = vsidsA[ai++];
                    bi++;
                }
            }
            int[] unionVsids = new int[count];
            Array.Copy(union, unionVsids, count);
            return (unionVsids);
        }

        /// <summary>
        /// Keeps the values of A that are absent from B, stepping B past smaller values and
        /// dropping equal ones from both. Example: A={1,3,5} and B={3} give {1,5}.
        /// </summary>
        public static int[] Difference (int[] vsidsA, int[] vsidsB)
        {
            int[] difference = new int[vsidsA.Length];
            int count = 0;
            int ai = 0;
            int bi = 0;
            while (ai < vsidsA.Length)
            {
                if (bi >= vsidsB.Length)
                {
                    difference[count++] = vsidsA[ai++];
                    continue;
                }
                if (vsidsA[ai] > vsidsB[bi])
                {
                    bi++;
                    continue;
                }
                if (vsidsA[ai] < vsidsB[bi])
                {
                    difference[count++] = vsidsA[ai++];
                    continue;
                }
                ai++;
                bi++;
            }
            int[] differenceVsids = new int[count];
            Array.Copy(difference, differenceVsids, count);
            return (differenceVsids);
        }
    }
}
