using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;
using Paratext.Data.Linguistics;
using Paratext.Data.Plugins;
using SIL.Scripture;
using UnicodeHelper;
using PtxUtils.Progress;
using NetLoc;

// ReSharper disable once CheckNamespace
namespace Paratext.Data.Terms
{
    /// <summary>
    /// Counts the found, denied and missing renderings of biblical terms
    /// </summary>
    public sealed class RenderingCounts
    {
        /// <summary>The number of the renderings found</summary>
        public int Found;
        /// <summary>The number of the renderings denied</summary>
        public int Denied;
        /// <summary>The number of the renderings missing</summary>
        public int Missing;
        /// <summary>True when the underlying text exists for at least one biblical term</summary>
        public bool AtLeastOneBook;

        /// <summary>
        /// Gets the biblical term rendering status
        /// </summary>
        public BiblicalTermStatus Status
        {
            get
            {
                // No matching text so the term renderings are irrelevant.
                if (!AtLeastOneBook)
                    return BiblicalTermStatus.SomeMissing;

                return SimpleStatus;
            }
        }

        /// <summary>
        /// Gets the simple status without the some/none text check.
        /// </summary>
        public BiblicalTermStatus SimpleStatus
        {
            get
            {
                // Missing outranks Denied. For example, Found=5, Denied=1, Missing=0 gives
                // AllFoundOrDenied, and any Missing above 0 gives SomeMissing.
                if (Missing > 0)
                    return BiblicalTermStatus.SomeMissing;

                // Missing renderings have maximum priority, Denials second
                return Denied > 0 ? BiblicalTermStatus.AllFoundOrDenied : BiblicalTermStatus.AllFound;
            }
        }

        /// <summary>
        /// Gets the count of terms that are handled (Found or Denied) in this current Project
        /// </summary>
        public int Handled => Found + Denied;

        /// <summary>
        /// Gets the total number of Biblical Terms
        /// </summary>
        public int Total => Found + Denied + Missing;

        /// <summary>
        /// Updates the counts based on the passed in data.  Handles booleans.
        /// </summary>
        /// <param name="foundText"></param>
        /// <param name="renderingFound"></param>
        /// <param name="renderingDenied"></param>
        public void Update(bool foundText, bool renderingFound, bool renderingDenied)
        {
            // Once we found at least one book all stays true.
            AtLeastOneBook |= foundText;

            // Found wins when both flags are true. Each call raises exactly one counter, so Total
            // equals the number of Update calls.
            if (renderingFound)
                ++Found;
            else if (renderingDenied)
                ++Denied;
            else
                ++Missing;
        }
    }

    /// <summary>
    /// Guesses at renderings for biblical terms based on their English glosses.  We guess when
    /// there is no current rendering for the term or when a current rendering
    /// was previously guessed for the term, but now there is no training text for it.
    /// </summary>
    [PublicAPI]
    public class RenderingGuesser : IRenderingsGuesser
    {
        private readonly ScrText scrText;
        private readonly CatalogSet ntCatSet;
        private readonly CatalogSet otCatSet;
        private readonly CatalogSet dcCatSet;
        private readonly GlossingEngine ntEngine;
        private readonly GlossingEngine otEngine;
        private readonly GlossingEngine dcEngine;
        private readonly TermRenderings renderings;
        private readonly TermRenderings modelRenderings;
        private readonly BetaInvScorer scorer;
        // This really doesn't need to be an instance member but the TextLoader won't give it to us.
        private readonly MorphTypes morphologyType;

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderingGuesser"/> class.
        /// </summary>
        /// <param name="scrText">The project to guess renderings for</param>
        /// <param name="modelScrText">The project with model renderings
        /// (overrides project rendering guesses for names which have these renderings)
        /// </param>
        public RenderingGuesser(
            ScrText scrText,
            ScrText modelScrText)
        {
            this.scrText = scrText;

            // Verses are split by testament. A verse whose reference cannot be parsed falls into
            // none of the three corpora.
            Corpus fullCorpus = Linguistics.Paratext.CreateCorpus(scrText);
            Corpus ntCorpus = fullCorpus.FilterVerses(IsNTVerse);
            Corpus otCorpus = fullCorpus.FilterVerses(IsOTVerse);
            Corpus dcCorpus = fullCorpus.FilterVerses(IsDCVerse);

            // Load stemming data
            TextLoader loader = new TextLoader();
            loader.LoadText(ntCorpus, null, 2, scrText, out ntCatSet, out morphologyType);
            loader.LoadText(otCorpus, null, 2, scrText, out otCatSet, out morphologyType);
            loader.LoadText(dcCorpus, null, 2, scrText, out dcCatSet, out morphologyType);

            // Determine the English scoring hints
            scorer = new BetaInvScorer {PhrasePenalty = 0.5};

            // Glossing engines for guessing non-name renderings
            ntEngine = new GlossingEngine(ntCatSet, new ReverseScorer(scorer));
            otEngine = new GlossingEngine(otCatSet, new ReverseScorer(scorer));
            dcEngine = new GlossingEngine(dcCatSet, new ReverseScorer(scorer));

            // Current target renderings
            renderings = TermRenderings.GetTermRenderings(scrText);

            // modelRenderings stays null without a model project; GlossName checks for this.
            if (modelScrText != null)
            {
                // Other model renderings
                modelRenderings = TermRenderings.GetTermRenderings(modelScrText);
            }
        }

        #region Implementation of IRenderingsGuesser
        /// <summary>
        /// Guess renderings for the given Biblical Terms file synchronously
        /// </summary>
        public void GuessAll(List<string> categories)
        {
            List<Term> allTerms = BiblicalTerms.GetBiblicalTerms(scrText.Settings).Terms.ToList();
            // The write lock covers all the guesses. Save runs only after the lock is released.
            using (renderings.UpdateLock(assumeDataModified:true))
            {
                using (var session = Progress.Mgr.StartTask(0, allTerms.Count,
                    Localizer.Str("RenderingGuesser_1", "Guessing renderings")))
                {
                    foreach (Term term in allTerms)
                    {
                        // An empty category list means every term is guessed. Otherwise a term
                        // needs at least one of the listed categories.
                        bool canGuessTerm = (categories.Count == 0);
                        if (!canGuessTerm)
                        {
                            foreach (string cat in categories)
                            {
                                if (term.CategoryIds.Contains(cat))
                                {
                                    canGuessTerm = true;
                                    break;
                                }
                            }
                        }
                        if (canGuessTerm)
                            GuessTerm(term);
                        // Progress counts every term, skipped ones included. Cancel is checked
                        // after the increment, and guesses already made are still saved at the
                        // end.
                        session.Incr();
                        if (session.Cancelled)
                            break;
                    }
                }
            }
            renderings.Save();
        }

        /// <summary>
        /// Gets a best guess for the given term, but doesn't store it in terms
        /// renderings.
        /// </summary>
        public List<string> GetGuessesForTerm(Term term)
        {
            TermRendering rendering = renderings.GetRendering(term.Id);
            // If we have a non-guessed rendering,
            // we can't produce a guess for this term.
            if (!rendering.Guess && rendering.GetMatcher().SearchStrings.Any())
                return null;
            // Terms without references get no guess. GuessTerm treats null like an empty result.
            if (term.References.Count == 0)
                return null;

            GlossingEngine engine;
            CatalogSet catSet;
            // Look at just one verse to see if name is NT or OT
            VerseRef verseRef = term.References[0].VerseRef;

            // The testament is taken from the first reference only. References to other testaments
            // are later dropped unless that testament's corpus has the verse.
            if (Canon.IsBookNT(verseRef.Book))
            {
                engine = ntEngine;
                catSet = ntCatSet;
            }
            else
            {
                verseRef = term.References[0].VerseRef;
                if (Canon.IsBookOT(verseRef.Book))
                {
                    engine = otEngine;
                    catSet = otCatSet;
                }
                else
                {
                    engine = dcEngine;
                    catSet = dcCatSet;
                }
            }

            // Remove duplicates from VerseRef list
            Dictionary<VerseRef, VerseRef> verseRefDict = new Dictionary<VerseRef, VerseRef>(term.References.Count);
            foreach (Verse verse in term.References)
            {
                verseRefDict[verse.VerseRef] = verse.VerseRef;
            }

            // For a numbered name such as "Name-2", references of every other numbered name with
            // the same base ("Name-1", "Name-3") are pooled in.
            if (term.CategoryIds.Contains("PN") && IsNumberedLemma(term.Lemma))
            {
                // Find all refs for all homonyms (only use homonyms in the same NT/OT/DC category)
                foreach (Term homonym in BiblicalTerms.GetBiblicalTerms(scrText.Settings).Terms)
                {
                    if (homonym.Id != term.Id && homonym.CategoryIds.Contains("PN") &&
                        IsNumberedLemma(homonym.Lemma) && GetUnnumberedLemma(homonym.Lemma) == GetUnnumberedLemma(term.Lemma))
                    {
                        foreach (Verse verse in homonym.References)
                        {
                            verseRefDict[verse.VerseRef] = verse.VerseRef;
                        }
                    }
                }
            }

            // Filter VerseRefs to be ones that exist in source corpus (some terms' refs may not
            // be in original corpus due to versification differences)
            List<VerseRef> allRefs = new List<VerseRef>(verseRefDict.Keys.Count);
            foreach (VerseRef key in verseRefDict.Keys)
            {
                // Invalid references are skipped. The corpus is looked up by English-versification
                // reference strings, but the reference kept is in its original versification.
                if (key.Valid)
                {
                    VerseRef newRef = key.Clone();
                    if (newRef.Versification != ScrVers.English)
                        newRef.ChangeVersification(ScrVers.English);
                    if (catSet.Corpus.LookupVerse(newRef.ToString()) != null)
                    {
                        allRefs.Add(key.Clone());
                    }
                }
            }

            // Names go through name glossing; everything else goes through the testament's
            // glossing engine.
            List<string> guesses = term.CategoryIds.Contains("PN") ? GlossName(term, catSet, allRefs) :
                GlossNonName(engine, allRefs);
            return guesses;
        }

        private static bool IsNTVerse(Linguistics.Verse verse)
        {
            VerseRef verseRef;
            try
            {
                // The reference is parsed again from its text, and any parse failure excludes the
                // verse.
                verseRef = new VerseRef(verse.VerseRef.ToString());
            }
            catch
            {
                // Should only get here if it is not an NT verse.
                return false;
            }
            return Canon.IsBookNT(verseRef.Book);
        }

        private static bool IsOTVerse(Linguistics.Verse verse)
        {
            VerseRef verseRef;
            try
            {
                verseRef = new VerseRef(verse.VerseRef.ToString());
            }
            catch
            {
                // Should only get here if it is not an OT verse.
                return false;
            }
            return Canon.IsBookOT(verseRef.Book);
        }

        private static bool IsDCVerse(Linguistics.Verse verse)
        {
            VerseRef verseRef;
            try
            {
                verseRef = new VerseRef(verse.VerseRef.ToString());
            }
            catch
            {
                // Should only get here if it is not a DC verse.
                return false;
            }
            // Anything that is neither an NT nor an OT book counts as DC.
            return !Canon.IsBookNT(verseRef.Book) && !Canon.IsBookOT(verseRef.Book);
        }
        #endregion

        private void GuessTerm(Term term)
        {
            System.Collections.Generic.List<string> guessedRenderings = GetGuessesForTerm(term);
            // Null or empty guesses leave the stored rendering untouched.
            if (guessedRenderings != null && guessedRenderings.Count > 0)
            {
                var rendering = renderings.GetRendering(term.Id);
                try
                {
                    // Guess is set only after the entries are accepted. An ArgumentException
                    // leaves the rendering exactly as it was.
                    rendering.RenderingsEntries = guessedRenderings;
                    rendering.Guess = true;
                }
                catch (ArgumentException)
                {
                    // Ignore this renderings entry.
                    // It doesn't look like a Valid Renderings entry.
                }
            }
        }

        private static bool IsNumberedLemma(string str)
        {
            // The pattern is unanchored and needs at least one character before "-digits". For
            // example, "Name-2" matches and "-2" does not.
            return Regex.IsMatch(str, ".+-[0-9]+");
        }

        private static string GetUnnumberedLemma(string str)
        {
            // Relies on IsNumberedLemma having been checked first, so a '-' is always present. For
            // example, "Name-2" becomes "Name".
            return str.Substring(0, str.LastIndexOf('-'));
        }

        private List<string> GlossName(Term term, CatalogSet catSet, List<VerseRef> glossRefs)
        {
            TermRendering modelRendering = null;
            if (modelRenderings != null)
            {
                modelRendering = modelRenderings.GetRendering(term.Id);
            }
            string glossStr;
            // The model project's first search string, when there is one, is glossed instead of
            // the term's own gloss.
            if (modelRendering != null && modelRendering.GetMatcher().SearchStrings.Any())
                glossStr = modelRendering.GetMatcher().SearchStrings.First();
            else
                glossStr = term.Gloss;
            double outScore;
            Item bestItem = NameGlosser.GlossName(catSet, scorer, glossRefs, glossStr, out outScore);
            List<string> result = new List<string>();
            // A score of 0.1 or less yields an empty list rather than a guess.
            if (bestItem != null && outScore > 0.1)
            {
                string renderingStr = ItemToRendering(bestItem);
                if (renderingStr != null)
                {
                    renderingStr = FindBestCase(glossRefs, renderingStr);
                    result.Add(renderingStr);
                }
            }
            return result;
        }

        private string FindBestCase(List<VerseRef> glossRefs, string glossItemStr)
        {
            CharacterCategorizer charCat = scrText.CharacterCategorizer;
            foreach (var glossRef in glossRefs)
            {
                string verseText = scrText.Parser.GetVerseText(glossRef);
                // try to find glossItemStr in the verse
                int foundIdx = -1;
                // The search ignores case and accepts only a match bounded by non-word-forming
                // characters. For example, "ana" in "Banana Ana" rejects the hits inside "Banana"
                // and returns "Ana".
                do
                {
                    foundIdx = verseText.IndexOf(glossItemStr, foundIdx + 1, StringComparison.OrdinalIgnoreCase);
                    if (foundIdx >= 0)
                    {
                        // found it!, now verify that it's an actual word (or word sequence)
                        if ((foundIdx == 0 || !charCat.IsWordFormingCharacter(verseText[foundIdx - 1], true)) &&
                            (foundIdx + glossItemStr.Length == verseText.Length ||
                             !charCat.IsWordFormingCharacter(verseText[foundIdx + glossItemStr.Length], true)))
                        {
                            // verified, so return the version of the word with the proper case
                            return verseText.Substring(foundIdx, glossItemStr.Length);
                        }
                    }
                } while (foundIdx >= 0);
            }
            // we didn't find a word in our corpus that matches the case of this string,
            // so just use the string as the effective gloss as provided by glossingEngine
            return glossItemStr;
        }

        private List<string> GlossNonName(GlossingEngine engine, List<VerseRef> glossRefs)
        {
            List<VerseResult> verseResults = engine.GlossVerses(glossRefs);
            Comparison<VerseResult> comp = (x, y) => y.Score.CompareTo(x.Score);
            // Sorted by descending score, so the first copy of each rendering kept below is its
            // highest-scoring one.
            verseResults.Sort(comp);
            List<Instance> renderingInstances = new List<Instance>();
            foreach (VerseResult result in verseResults)
            {
                if (result.Score > 0.1)
                    renderingInstances.Add(result.Instance);
            }
            // Build a list of rendering strings
            List<string> renderings = new List<string>();
            foreach (Instance renderingInstance in renderingInstances)
            {
                string renderingStr = ItemToRendering(renderingInstance.Entry.Item);
                // Null items are skipped, and duplicate strings keep only their first,
                // highest-ranked occurrence.
                if (renderingStr != null && !renderings.Contains(renderingStr))
                    renderings.Add(renderingStr);
            }
            return renderings;
        }

        private string ItemToRendering(Item item)
        {
            string str = null;
            if (item is WordItem)
            {
                WordItem winst = item as WordItem;
                str = winst.Str;
            }
            else if (item is PhraseItem)
            {
                PhraseItem pinst = item as PhraseItem;
                // Phrase words are joined with single spaces, with no trailing space.
                str = "";
                foreach (WordItem winst in pinst.Items)
                {
                    str = str + winst.Str + " ";
                }
                str = str.Trim();
            }
            else if (item is Linguistics.Morph.MorphGroup)
            {
                Linguistics.Morph.MorphGroup ginst = item as Linguistics.Morph.MorphGroup;
                Linguistics.Morph.StemRoot root = ginst.Root;
                // The stem gets '*' on the side or sides where the morphology type lets affixes
                // attach. For example, a suffixing language gives "stem*". Any other item or
                // morphology type returns null.
                if (morphologyType == MorphTypes.Suffix)
                    str = root.Stem + "*";
                else if (morphologyType == MorphTypes.Affix)
                    str = "*" + root.Stem + "*";
                else if (morphologyType == MorphTypes.Prefix)
                    str = "*" + root.Stem;
            }
            return str;
        }
    }
}
