/*
 * Wraps another Scorer and answers each query for the opposite direction by swapping source and
 * target before delegating. This lets a scorer written for source-to-target pairs score
 * target-to-source pairs. Verse and match counts pass through unchanged.
 */
namespace Paratext.Data.Linguistics
{
    public class ReverseScorer : Scorer
    {
        private readonly Scorer scorer;

        public ReverseScorer(Scorer scorer)
        {
            this.scorer = scorer;
        }

        public double Score(Juncture juncture)
        {
            return scorer.Score(ReverseJuncture(juncture));
        }

        public double Score(Item srcItem, Item trgtItem, int verseCount, int srcCount, int trgtCount, int matchCount)
        {
            // Only the item pair and the count pair are swapped; verseCount and matchCount are
            // passed as given.
            return scorer.Score(trgtItem, srcItem, verseCount, trgtCount, srcCount, matchCount);
        }

        public bool IsViable(Juncture juncture)
        {
            return scorer.IsViable(ReverseJuncture(juncture));
        }

        public bool IsViable(int srcCount, int trgtCount)
        {
            return scorer.IsViable(trgtCount, srcCount);
        }

        private static Juncture ReverseJuncture(Juncture junc)
        {
            // Catalogs, items and counts are all swapped.
            return new Juncture(junc.TrgtCatalog, junc.SrcCatalog, junc.TrgtItem, junc.SrcItem, junc.VerseCount,
                junc.TrgtCount, junc.SrcCount, junc.MatchCount);
        }
    }
}
