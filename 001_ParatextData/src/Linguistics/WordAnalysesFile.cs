/*
 * Keeps a project's word analyses in an XML file and hands them out as WordAnalysis objects built
 * by a lexicon. For each word, the file stores one or more lists of lexeme ids. WordAnalysesFile
 * is the per-project handle: it loads a WordAnalysesData when read from disk, passes queries and
 * edits to it, and wraps each add or remove in an update lock that saves. WordAnalysesData keys
 * entries by word and locks the map for lookups and each entry's list for its analyses.
 * WordAnalysesManager returns this file for a project and, if the project is writable, first moves
 * analyses found in the embedded lexicon data into it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
    /// <summary>
    /// Read/write utilities for WordAnalyses.xml, a persisted project file
    /// </summary>
    public class WordAnalysesFile : PersistedProjectFile, LexicalContracts.WordAnalyses
    {
        /// <summary>
        /// The lexicon must be assigned before Reload, because ReadFromDisk copies it into the
        /// freshly read data; otherwise data.Lexicon would be null and GetWordAnalyses would return
        /// nothing.
        /// </summary>
        private WordAnalysesFile(ScrText scrText, LexiconV2 lexicon) : base(scrText, fileName)
        {
            this.lexicon = lexicon;
            Reload();
        }

        public const string fileName = "WordAnalyses.xml";

        /// <summary>
        /// Get the word analyses file for the given project
        /// </summary>
        /// <param name="scrText">ScrText for the project.</param>
        /// <param name="lexicon">Lexicon for building WordAnalysis from file data</param>
        public static WordAnalysesFile Get(ScrText scrText, LexiconV2 lexicon)
        {
            // The lexicon is captured only by this factory lambda, so it reaches an instance only
            // through the constructor; this method does not pass it to an instance that comes back
            // from the cache.
            return FromCache(scrText, fileName, (string relPath) => new WordAnalysesFile(scrText, lexicon));
        }

        private WordAnalysesData data = null;
        private readonly LexiconV2 lexicon;

        protected override void ReadFromDisk()
        {
            // A null read result becomes an empty data set, so data is never null after a read.
            // ScrText and Lexicon are XmlIgnore, so they have to be set again after every read.
            data = ReadFile<WordAnalysesData>() ?? new WordAnalysesData();
            data.ScrText = scrText;
            data.Lexicon = lexicon;
        }

        protected override void WriteToDisk()
        {
            SaveFile(data);
        }

        public LexicalContracts.WordAnalysis CreateWordAnalysis(string word, IEnumerable<LexicalContracts.Lexeme> lexemes)
        {
            return data.CreateWordAnalysis(word, lexemes);
        }

        public IEnumerable<LexicalContracts.WordAnalysis> GetWordAnalyses(string word)
        {
            return data.GetWordAnalyses(word);
        }

        public void AddWordAnalysis(LexicalContracts.WordAnalysis lexemes)
        {
            using (UpdateLock(true)) // saves on exit
            {
                data.AddWordAnalysis(lexemes);
            }
        }

        public void RemoveWordAnalysis(LexicalContracts.WordAnalysis lexemes)
        {
            using (UpdateLock(true)) // saves on exit
            {
                data.RemoveWordAnalysis(lexemes);
            }
        }

        public IEnumerable<LexicalContracts.WordAnalysis> WordAnalyses => data.WordAnalyses;
    }

    [XmlRoot("WordAnalyses")]
    public class WordAnalysesData : LexicalContracts.WordAnalyses
    {
        /// <summary>
        /// Word analyses entries
        /// </summary>
        [XmlElement("Entry")]
        public WordAnalysesEntry[] Entries
        {
            get
            {
                lock (EntryMap)
                {
                    // Serialization takes a snapshot of the entries, in the dictionary's
                    // enumeration order.
                    return EntryMap.Values.ToArray();
                }
            }
            // Deserialized entries are merged into EntryMap rather than replacing it, and a null
            // array is ignored. If two Entry elements share the Word "a", the later one wins.
            set
            {
                if (value != null)
                {
                    lock (EntryMap)
                    {
                        foreach (var e in value)
                        {
                            EntryMap[e.Word] = e;
                        }
                    }
                }
            }
        }

        private LexiconV2 lexicon = null;

        [XmlIgnore]
        public ScrText ScrText;

        [XmlIgnore]
        public Dictionary<string, WordAnalysesEntry> EntryMap = new Dictionary<string, WordAnalysesEntry>();

        [XmlIgnore]
        public LexiconV2 Lexicon
        {
            get => lexicon;
            set { lexicon = value; }
        }

        public LexicalContracts.WordAnalysis CreateWordAnalysis(string word, IEnumerable<LexicalContracts.Lexeme> lexemes)
        {
            return new SimpleWordAnalysis(word, lexemes);
        }

        public IEnumerable<LexicalContracts.WordAnalysis> GetWordAnalyses(string word)
        {
            // The lookup word is normalized with the project's rules, or with the default
            // string.Normalize form when there is no ScrText.
            word = ScrText != null ? ScrText.Normalize(word, true) : word.Normalize();
            // Without a lexicon no WordAnalysis can be built, so the result is empty even when the
            // word has stored entries.
            if (lexicon == null)
            {
                return Enumerable.Empty<LexicalContracts.WordAnalysis>();
            }
            WordAnalysesEntry entry;
            lock (EntryMap)
            {
                if (!EntryMap.TryGetValue(word, out entry))
                {
                    return Enumerable.Empty<LexicalContracts.WordAnalysis>();
                }
            }
            // Only this call reads the lexicon under no lock; the entry's Analyses list is copied
            // under its own lock, so an add or remove on the same entry does not overlap it.
            List<WordAnalysisData> analyses;
            lock (entry.Analyses)
            {
                analyses = entry.Analyses.ToList();
            }
            return lexicon.BuildAnalyses(entry.Word, analyses);
        }

        public void AddWordAnalysis(LexicalContracts.WordAnalysis lexemes)
        {
            WordAnalysesEntry entry;
            lock (EntryMap)
            {
                if (!EntryMap.TryGetValue(lexemes.Word, out entry))
                {
                    // The entry is created and stored under the map lock, so two concurrent adds
                    // for a new word end up sharing one entry.
                    entry = new WordAnalysesEntry { Word = lexemes.Word };
                    EntryMap[lexemes.Word] = entry;
                }
            }
            // Ids keep lexeme order, and the SequenceEqual checks are order-sensitive: ["a","b"]
            // and ["b","a"] count as two different analyses.
            var lexemeIds = new List<string>(lexemes.Select(l => l.Id));
            lock (entry.Analyses)
            {
                if (entry.Analyses.Any(a => a.LexemeIds.SequenceEqual(lexemeIds)))
                {
                    return; // already have
                }
                entry.Analyses.Add(new WordAnalysisData { LexemeIds = lexemeIds });
            }
        }

        public void RemoveWordAnalysis(LexicalContracts.WordAnalysis lexemes)
        {
            WordAnalysesEntry entry;
            lock (EntryMap)
            {
                if (!EntryMap.TryGetValue(lexemes.Word, out entry))
                {
                    return;
                }
            }
            var lexemeIds = new List<string>(lexemes.Select(l => l.Id));
            lock (entry.Analyses)
            {
                // Every analysis with the same ordered ids is removed. The entry stays in the map
                // even if its list becomes empty, so it is still written out with no Analysis
                // elements.
                entry.Analyses.RemoveAll(a => a.LexemeIds.SequenceEqual(lexemeIds));
            }
        }

        public IEnumerable<LexicalContracts.WordAnalysis> WordAnalyses
        {
            get
            {
                List<WordAnalysesEntry> entries;
                lock (EntryMap)
                {
                    entries = EntryMap.Values.ToList();
                }
                // SelectMany is lazy, so each entry's copy and its BuildAnalyses call happen only
                // as the caller enumerates, not when the getter returns.
                return entries.SelectMany(entry =>
                {
                    List<WordAnalysisData> analyses;
                    lock (entry.Analyses)
                    {
                        analyses = entry.Analyses.ToList();
                    }
                    return lexicon.BuildAnalyses(entry.Word, analyses);
                });
            }
        }

        /// <summary>
        /// Nothing is written here; the file is saved by WordAnalysesFile when its update lock
        /// ends.
        /// </summary>
        public void Save()
        {

        }
    }

    /// <summary>
    /// One Entry element per word, carrying the word as an attribute and one Analysis element per
    /// list of lexeme ids.
    /// </summary>
    public class WordAnalysesEntry
    {
        [XmlAttribute("Word")]
        public string Word;

        [XmlElement("Analysis")]
        public List<WordAnalysisData> Analyses = new List<WordAnalysisData>();
    }

    [XmlRoot("WordAnalysis")]
    public class WordAnalysisData
    {
        [XmlElement("Lexeme")]
        public List<string> LexemeIds = new List<string>();
    }

    /// <summary>
    /// Provides access to the word analyses for managed projects via some possibly overridable Get method.
    /// </summary>
    public static class WordAnalysesManager
    {
        public static LexicalContracts.WordAnalyses Get(ScrText scrText, LexiconV2 overrideLexicon = null)
        {
            var embeddedWordAnalyses = XmlLexicon.Get(scrText);
            // An explicit override lexicon takes precedence over the project's file lexicon when
            // building analyses.
            var wordAnalyses = WordAnalysesFile.Get(scrText, overrideLexicon ?? LexiconManager.GetFileLexicon(scrText));

            // The embedded analyses are copied to a list before the loop because the loop removes
            // from that same source while walking it.
            var embeddedAnalyses = embeddedWordAnalyses.WordAnalyses.ToList();
            // Analyses move only when the project is writable. Otherwise they stay embedded, and
            // the returned object holds only what the file already has.
            if (embeddedAnalyses.Count > 0 && scrText.FileManager.IsWritable)
            {
                // move analyses from embedded data to the managed data
                foreach (var analysis in embeddedAnalyses)
                {
                    // Each add is saved by its own update lock before the matching analysis is
                    // removed from the embedded data.
                    wordAnalyses.AddWordAnalysis(analysis);
                    embeddedWordAnalyses.RemoveWordAnalysis(analysis);
                }
            }

            return wordAnalyses;
        }
    }

    /// <summary>
    /// A string item serialized as a "word" element.
    /// </summary>
    [XmlRoot("word")]
    public class WordItem : StringItem
    {
        public WordItem() { }
        public WordItem(string word) : base(word) { }
    }

}
