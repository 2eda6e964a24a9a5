/*
 * Produces guessed word analyses for a scripture text from a statistical morphology. FindGuesses
 * first finds the newest write time among the present book files and passes that time, less 21
 * days, to TextLoader.LoadMorphology. If no morphology comes back, it builds a corpus, itemizes
 * its words and creates a morphology from the word catalog. Each surface form of every morph group
 * inflection then maps to a list of analyses. Each analysis holds prefix lexemes, then stem
 * lexemes, then suffix lexemes, all found or created in the lexicon. Progress is reported against
 * a task of three units.
 */
namespace Paratext.Data.Linguistics
{
    using Morph;
    using global::Paratext.LexicalContracts;
    using PtxUtils;
    using PtxUtils.Progress;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// This is a static facade that hides the implementation dependencies.
    /// </summary>
    public static class StatisticalMorphGuesser
    {
        /// <summary>
        /// Returns null, not an empty dictionary, when no morph groups are available.
        /// </summary>
        public static Dictionary<string, List<WordAnalysis>> FindGuesses(ScrText scrText,
            LexiconV2 lexicon, WordAnalyses wordAnalyses)
        {
            TextLoader textLoader = new TextLoader();
            Dictionary<string, List<WordAnalysis>> guesses = null;
            using (IProgressSession progress = Progress.Mgr.StartTask(0, 3, null))
            {
                // Starting ten years back means any book written earlier is ignored; if no book
                // file exists, the time stays at this value.
                DateTime lastWriteTIme = DateTime.Now.AddYears(-10);
                foreach (int bookNum in scrText.Settings.BooksPresentSet.SelectedBookNumbers)
                {
                    string bookFile = scrText.Settings.BookFileName(bookNum);
                    if (scrText.FileManager.Exists(bookFile) &&
                        scrText.FileManager.GetLastWriteTime(bookFile) > lastWriteTIme)
                    {
                        lastWriteTIme = scrText.FileManager.GetLastWriteTime(bookFile);
                    }
                }
                MorphTypes morphTypes;
                // A null result means no stored morphology was returned and triggers the rebuild
                // below.
                MorphGroup[] morphGroups = textLoader.LoadMorphology(scrText.Guid, lastWriteTIme.AddDays(-21),
                    out morphTypes);
                progress.Incr(1);
                if (morphGroups == null)
                {
                    Corpus c = Paratext.CreateCorpus(scrText, textLoader.CorpusCacheBasePath);
                    WordItemizer itemizer = new WordItemizer();
                    CatalogSet catalogs = new CatalogSet(c);
                    itemizer.Itemize(catalogs);
                    Profiling.Mark();
                    // The catalog for WordItem, filled by the itemizer above, is the input the
                    // morphology is built from.
                    morphGroups = textLoader.CreateMorphology(c, catalogs[typeof(WordItem)], out morphTypes);
                    Profiling.Mark("create morphology");
                }
                progress.Incr(1);
                if (morphGroups != null && morphGroups.Length > 0)
                {
                    guesses = new Dictionary<string, List<WordAnalysis>>();
                    foreach (MorphGroup morphGroup in morphGroups)
                    {
                        foreach (MorphGroupInfl morphGroupInfl in morphGroup.MorphGroupInfls)
                        {
                            foreach (string opaqueStr in morphGroupInfl.SurfForms)
                            {
                                List<WordAnalysis> analyses;
                                // Several groups or inflections can share a surface form, so
                                // analyses for that form build up in one list.
                                if (!guesses.TryGetValue(opaqueStr, out analyses))
                                {
                                    analyses = new List<WordAnalysis>();
                                    guesses[opaqueStr] = analyses;
                                }
                                var lexemes = new List<Lexeme>();
                                // Prefixes go before the stem and suffixes after it, giving
                                // lexemes in word order; empty affixes are skipped.
                                foreach (Infl inf in morphGroupInfl.InflSet.Infls)
                                {
                                    if (inf is PrefixInfl && (inf as PrefixInfl).Prefix.Length > 0)
                                        lexemes.AddRange(lexicon.FindOrCreateHomographs(LexemeType.Prefix,
                                            scrText.Normalize((inf as PrefixInfl).Prefix, true)));
                                }
                                // The stem text is the group's simple string, normalized like the
                                // affixes; every homograph returned is appended.
                                lexemes.AddRange(lexicon.FindOrCreateHomographs(LexemeType.Stem,
                                    scrText.Normalize(morphGroup.ToSimpleString(), true)));
                                foreach (Infl inf in morphGroupInfl.InflSet.Infls)
                                {
                                    if (inf is SuffixInfl && (inf as SuffixInfl).Suffix.Length > 0)
                                        lexemes.AddRange(lexicon.FindOrCreateHomographs(LexemeType.Suffix,
                                            scrText.Normalize((inf as SuffixInfl).Suffix, true)));
                                }
                                // The dictionary key stays the raw surface form, while the
                                // analysis gets its normalized form.
                                analyses.Add(wordAnalyses.CreateWordAnalysis(scrText.Normalize(opaqueStr, true), lexemes));
                            }
                        }
                    }
                }
                return guesses;
            }
        }
    }
}
