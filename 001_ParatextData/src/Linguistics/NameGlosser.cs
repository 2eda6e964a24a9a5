using System.Collections.Generic;
using System;
using System.Text;
using PtxUtils;

namespace Paratext.Data.Linguistics
{
    /// <summary>
    /// Assigns a single gloss to a name occurrence.
    /// </summary>
    public static class NameGlosser
    {
        /// <summary>
        /// Glosses the name as a whole based on all the verses of the name as a whole. Also includes in the score a comparison of the
        /// glossed name to the name in its text form.
        /// </summary>
        /// <returns>The gloss item to use.</returns>
        public static Item GlossName(CatalogSet trgtCatSet, Scorer scorer, List<SIL.Scripture.VerseRef> verseRefs, string modelName, out double glossScore)
        {
            return GlossName(trgtCatSet, scorer, GlossingEngine.VerseRefsToVerseCollection(verseRefs), modelName, out glossScore);
        }

        /// <summary>
        /// Glosses the name as a whole based on all the verses of the name as a whole. Also includes in the score a comparison of the
        /// glossed name to the name in its text form.
        /// </summary>
        /// <returns>The gloss item to use.</returns>
        public static Item GlossName(CatalogSet trgtCatSet, Scorer scorer, List<object> verserefs, string modelName, out double glossScore)
        {
            // Starting at zero means a candidate must score strictly above zero to be chosen. With
            // no verse references the result is null and the score stays 0.
            glossScore = 0;
            if (verserefs.Count == 0)
                return null;

            var verseSet = GlossingEngine.CreateVersesCatalogSet(trgtCatSet, verserefs);
            JunctureFinder jfinder = new JunctureFinder(verseSet, trgtCatSet, scorer);

            // In the single-verse path, words whose entry count is 200 or more are not scored by
            // name similarity.
            int specifiedMeaningCount = 200; // number of contexts at which we won't look to glosses we don't know

            // match using junctures
            Item result = null;
            // With a single verse there is nothing to correlate across verses. So each word of
            // that verse is scored only by its likeness to the model name, plus a bonus for
            // capitals.
            if (verserefs.Count == 1)
            {
                var vrstr = verserefs[0];
                var verse = trgtCatSet.Corpus.LookupVerse(vrstr);
                var instances = trgtCatSet[typeof(WordItem)].GetVerseInstances(verse);
                foreach (var inst in instances)
                {
                    if (inst.Entry.Count < specifiedMeaningCount)
                    {
                        // try matching directly against the text of the verse
                        string match = verse.Text.Substring(inst.Index, inst.Length);
                        double nameScore = 0;
                        if (modelName != null)
                            nameScore += (ScoreSoundSimilarity(match, modelName) + ScoreSimilarity(match, modelName)) / 2;
                        // slightly favor capitalized words
                        if (match != match.ToLowerInvariant())
                            nameScore += 0.5;
                        // The comparison is strict, so on a tie the earlier candidate is kept.
                        if (nameScore > glossScore)
                        {
                            result = inst.Entry.Item;
                            glossScore = nameScore;
                        }
                    }
                    // This is a fallback only while nothing has scored: a word whose entry count
                    // is exactly 1 is taken even if it scored nothing.
                    if (inst.Entry.Count == 1 && result == null)
                        result = inst.Entry.Item;
                }
            }
            else
            {
                List<int> vrsSeqIds = new List<int>(verserefs.Count);
                // Each element must be a string. The foreach cast throws InvalidCastException for
                // any other type.
                foreach (string vr in verserefs)
                    vrsSeqIds.Add(trgtCatSet.Corpus.LookupVerseSeqId(vr));
                foreach (var juncture in jfinder.FindJunctures(null, null, vrsSeqIds.ToArray()))
                {
                    var nameText = juncture.TrgtItem.ToString();
                    // The juncture score is the base. The name likeness below adds the mean of two
                    // scores in [0, 1], so it adds at most 1.
                    double nameScore = scorer.Score(juncture);
                    if (modelName != null)
                        nameScore += (ScoreSoundSimilarity(nameText, modelName) + ScoreSimilarity(nameText, modelName)) / 2;
                    if (nameScore > glossScore)
                    {
                        glossScore = nameScore;
                        result = juncture.TrgtItem;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The score is the similarity between the model and this name. 1.0 is perfect.
        /// </summary>
        static double ScoreSoundSimilarity(string a, string b)
        {
            // The sound forms may be empty, for example for a name made only of vowels and h.
            // ScoreSimilarity then returns 0.
            return ScoreSimilarity(FindSoundsOfString(a), FindSoundsOfString(b));
        }

        /// <summary>
        /// The score is the similarity between the model and this name. 1.0 is perfect.
        /// </summary>
        static double ScoreSimilarity(string a, string b)
        {
            // An empty string yields 0 rather than a division by zero below.
            if (a.Length == 0 || b.Length == 0)
                return 0;
            var editDistance = StringUtils.LevenshteinDistance(a, b);
            // The distance is divided by the shorter length. For example, "abcd" against "abce"
            // has distance 1 over length 4, giving 0.75. A distance larger than the shorter length
            // would go negative, so it is clamped to 0.
            var score = 1 - (double)editDistance / Math.Min(a.Length, b.Length);
            if (score > 1.0)
                score = 1.0;
            if (score < 0)
                score = 0;
            return score;
        }
        static string FindSoundsOfString(string str)
        {
            // simplistic model of similar sounds
            str = str.ToLowerInvariant();
            // The multi-letter rewrites must run before the per-character pass. Otherwise "ph"
            // would become 'f' from 'p' and 'h' would be dropped, which happens to match, but "x"
            // would reach the switch as 'x' instead of "cs".
            str = str.Replace("x", "cs");
            str = str.Replace("ph", "f");
            str = str.Replace("aia", "aya"); // for namanaia in sihan.lif, also precedes one of the glosses.
            // Worked example: "Phillip" lowercases to "phillip", becomes "fillip", the doubled l
            // collapses, vowels drop and p maps to f, giving "flf".
            StringBuilder builder = new StringBuilder(str.Length);
            for (var i = 0; i < str.Length; ++i)
            {
                var c = str[i];
                // skip doubles
                if (i < str.Length - 1 && c == str[i + 1])
                    continue;
                // Digits, spaces and punctuation are dropped entirely.
                if (Char.IsLetter(c))
                {
                    switch (c)
                    {
                        case 'j':
                        case 'y':
                            builder.Append('g');
                            break;
                        case 'k':
                        case 'q':
                            builder.Append('c');
                            break;
                        case 'p':
                            builder.Append('f');
                            break;
                        case 't':
                            builder.Append('d');
                            break;
                        case 'r':
                            builder.Append('l');
                            break;
                        case 'z':
                            builder.Append('s');
                            break;
                        case 'v': // ambiguous in sihan
                        case 'w':
                            builder.Append('c');
                            break;

                        case 'a':
                        case 'e':
                        case 'h':
                        case 'i':
                        case 'o':
                        case 'u':
                            // skip vowels and h
                            break;
                        // accented letters
                        case 'à':
                        case 'á':
                        case 'ä':
                        case 'è':
                        case 'é':
                        case 'ë':
                        case 'ì':
                        case 'í':
                        case 'ï':
                        case 'ò':
                        case 'ó':
                        case 'ö':
                        case 'ù':
                        case 'ú':
                        case 'ü':
                        case 'ɑ':
                        case 'ɒ':
                        case 'ɔ':
                        case 'ɘ':
                        case 'ə':
                        case 'ɚ':
                        case 'ɛ':
                        case 'ɜ':
                        case 'ɝ':
                            // skip vowels
                            break;
                        case 'b':
                        case 'c':
                        case 'd':
                        case 'f':
                        case 'g':
                        case 'l':
                        case 'm':
                        case 'n':
                        case 's':
                        case 'x':
                        // accented letters
                        case 'â':
                        case 'ã':
                        case 'å':
                        case 'æ':
                        case 'ç':
                        case 'ê':
                        case 'î':
                        case 'ð':
                        case 'ñ':
                        case 'ô':
                        case 'õ':
                        case '÷':
                        case 'ø':
                        case 'û':
                        case 'ɓ':
                        case 'ɕ':
                        case 'ɖ':
                        case 'ɗ':
                            builder.Append(c);
                            break;
                        // Letters not listed are kept unchanged, so unlisted scripts still compare
                        // character by character.
                        default:
                            builder.Append(c);
                            break;
                    }
                }
            }
            return builder.ToString();
        }
    }
}
