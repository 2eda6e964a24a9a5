/*
 * Keeps tables of lexicon plugins and their descriptions, keyed by plugin id, with separate tables
 * for the V1 and V2 contracts. Every public lookup first calls the InitializeWrapper hook. A V2
 * request falls back to the V1 table and wraps the V1 plugin in an adapter, so callers only see V2
 * types. The adapters pass most calls to the wrapped V1 object, wrap each lexicon, word-analysis
 * set and analysis it returns, and give fixed answers or throw NotSupportedException for members
 * V1 cannot supply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
    /// <summary>
    /// Describes one plugin for listing; identity rests on the id alone.
    /// </summary>
    public class LexiconPluginInfo
    {
        private readonly string id;
        private readonly string displayName;

        public LexiconPluginInfo(string id, string displayName)
        {
            this.id = id;
            this.displayName = displayName;
        }

        public string ID => id;

        public string DisplayName => displayName;

        #region Overrides and operator overloads
        /// <summary>
        /// Only the id is compared, so two infos with the same id but different display names are
        /// equal and collapse to one entry in a HashSet.
        /// </summary>
        public override bool Equals(object? obj)
        {
            var lexiconInfo = obj as LexiconPluginInfo;
            return lexiconInfo != null && id == lexiconInfo.id;
        }

        /// <summary>
        /// Hashes the id only, matching Equals; a null id would throw here.
        /// </summary>
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
        #endregion
    }

    public class LexiconPluginManager
    {
        /// <summary>
        /// This class only reads these protected tables, so they stay empty unless a derived class
        /// fills them, for example from InitializeWrapper.
        /// </summary>
        protected readonly Dictionary<string, LexiconPlugin> lexiconPlugins = new Dictionary<string, LexiconPlugin>();
        protected readonly HashSet<LexiconPluginInfo> lexiconPluginInfos = new HashSet<LexiconPluginInfo>();
        protected readonly Dictionary<string, LexiconPluginV2> lexiconPluginsV2 = new Dictionary<string, LexiconPluginV2>();
        protected readonly HashSet<LexiconPluginInfo> lexiconPluginInfosV2 = new HashSet<LexiconPluginInfo>();

        /// <summary>
        /// Called at the start of every lookup; the base version does nothing.
        /// </summary>
        protected virtual void InitializeWrapper() { }

        public IEnumerable<LexiconPluginInfo> LexiconPluginInfos
        {
            get
            {
                InitializeWrapper();
                // Union deduplicates through LexiconPluginInfo.Equals, so an id present in both
                // sets is listed once, as the V1 entry, because the V1 set is enumerated first.
                return lexiconPluginInfos.Union(lexiconPluginInfosV2);
            }
        }

        public bool TryGetLexiconPlugin(string id, out LexiconPlugin? lexiconPlugin)
        {
            InitializeWrapper();
            return lexiconPlugins.TryGetValue(id, out lexiconPlugin);
        }

        public bool TryGetLexiconPluginV2(string id, out LexiconPluginV2? lexiconPlugin)
        {
            InitializeWrapper();
            // The V2 table is looked up first; a V1 plugin gets a fresh wrapper on each call, so
            // callers do not share wrapper instances.
            if (lexiconPluginsV2.TryGetValue(id, out lexiconPlugin))
                return true;
            // Reached only when the id is absent from the V2 table; the V1 plugin is then adapted
            // instead of failing.
            if (!lexiconPlugins.TryGetValue(id, out var v1Plugin))
                return false;
            lexiconPlugin = new LexiconPluginV1ToV2Wrapper(v1Plugin);
            return true;
        }

        /// <summary>
        /// Returns a V2 plugin for the id from either table, or throws ArgumentException naming the
        /// id parameter when neither table has it.
        /// </summary>
        public LexiconPluginV2 GetLexiconPluginV2(string id)
        {
            InitializeWrapper();
            if (TryGetLexiconPluginV2(id, out var plugin) && plugin is not null)
                return plugin;

            if (TryGetLexiconPlugin(id, out var v1Plugin) && v1Plugin is not null)
                return new LexiconPluginV1ToV2Wrapper(v1Plugin);
            
            throw new ArgumentException("The specified lexicon plugin cannot be found.", "id");
        }

        public static LexiconPluginManager Default = new LexiconPluginManager();
    }

    /// <summary>
    /// Wraps LexiconPluginV1 objects to satisfy the V2 interface.
    /// Do this because otherwise Lexicon would have to implement both interfaces, since some V1 plugins may be present at
    /// the same time as V2 plugins.
    /// </summary>
    internal class LexiconPluginV1ToV2Wrapper : LexiconPluginV2
    {
        /// <summary>
        /// Holds the V1 plugin taken from the manager's table, so disposing this wrapper disposes
        /// that shared plugin.
        /// </summary>
        private LexiconPlugin lexiconPluginV1Implementation;

        internal LexiconPluginV1ToV2Wrapper(LexiconPlugin lexiconPlugin)
        {
            lexiconPluginV1Implementation = lexiconPlugin;
        }


        #region Dispose
        public void Dispose()
        {
            lexiconPluginV1Implementation.Dispose();
        }
        #endregion

        public bool ChooseLexicalProject(out string projectId)
        {
            return lexiconPluginV1Implementation.ChooseLexicalProject(out projectId);
        }

        public LexicalProjectValidationResult ValidateLexicalProject(string projectId, string langId)
        {
            return lexiconPluginV1Implementation.ValidateLexicalProject(projectId, langId);
        }

        public LexiconV2 GetLexicon(string scrTextName, string projectId, string langId)
        {
            // Each call wraps the newly returned V1 lexicon in a new adapter.
            return new LexiconV1ToV2Wrapper(lexiconPluginV1Implementation.GetLexicon(scrTextName, projectId, langId));
        }

        public WordAnalysesV2 GetWordAnalyses(string scrTextName, string projectId, String langId)
        {
            return new WordAnalysesV1ToV2Wrapper(lexiconPluginV1Implementation.GetWordAnalyses(scrTextName, projectId, langId));
        }
    }

    internal class LexiconV1ToV2Wrapper : LexiconV2
    {
        private Lexicon lexiconV1Implementation;

        internal LexiconV1ToV2Wrapper(Lexicon lexicon)
        {
            lexiconV1Implementation = lexicon;
        }

        /// <summary>
        /// Tells LexiconExtensions.FindOrCreateLexemeById that an unknown id can be parsed back
        /// into a LexemeKey to find or create the first homograph.
        /// </summary>
        public bool EncodesKeyInId => true;

        public IEnumerable<Lexeme> Lexemes => lexiconV1Implementation.Lexemes;

        public Lexeme this[String id] => lexiconV1Implementation[id];

        /// <summary>
        /// Yields exactly one lexeme: the one stored under the id built from type and form, or a
        /// newly created one when that lookup returns null, so the V1 lexicon gains an entry on a
        /// miss.
        /// </summary>
        public IEnumerable<Lexeme> FindAllHomographs(LexemeType type, string lexicalForm)
        {
            var key = new LexemeKey(null, type, lexicalForm);
            var lexeme = this[key.Id] ?? CreateLexeme(type, lexicalForm);
            yield return lexeme;
        }

        public Lexeme FindLexemeForAnalysis(WordAnalysis analysis)
        {
            return null;
        }

        public Lexeme CreateLexeme(LexemeType type, string lexicalForm)
        {
            return lexiconV1Implementation.CreateLexeme(type, lexicalForm);
        }

        public void RemoveLexeme(Lexeme lexeme)
        {
            lexiconV1Implementation.RemoveLexeme(lexeme);
        }

        public void AddLexeme(Lexeme lexeme)
        {
            lexiconV1Implementation.AddLexeme(lexeme);
        }

        public void Save()
        {
            lexiconV1Implementation.Save();
        }

        #region events
        /// <summary>
        /// Handlers are attached to and removed from the V1 lexicon's own event, so they fire with
        /// whatever the V1 lexicon passes.
        /// </summary>
        public event LexemeAddedEventHandler LexemeAdded
        {
            add { lexiconV1Implementation.LexemeAdded += value; }
            remove { lexiconV1Implementation.LexemeAdded -= value; }
        }

        public event LexiconSenseAddedEventHandler LexiconSenseAdded
        {
            add { lexiconV1Implementation.LexiconSenseAdded += value; }
            remove { lexiconV1Implementation.LexiconSenseAdded -= value; }
        }

        public event LexiconGlossAddedEventHandler LexiconGlossAdded
        {
            add { lexiconV1Implementation.LexiconGlossAdded += value; }
            remove { lexiconV1Implementation.LexiconGlossAdded -= value; }
        }
        #endregion 

        public Lexeme FindClosestMatchingLexeme(string wordForm)
        {
            return lexiconV1Implementation.FindClosestMatchingLexeme(wordForm);
        }

        public IEnumerable<Lexeme> FindMatchingLexemes(string wordForm)
        {
            return lexiconV1Implementation.FindMatchingLexemes(wordForm);
        }

        public bool CanOpenInLexicon => lexiconV1Implementation.CanOpenInLexicon;

        public void OpenInLexicon(Lexeme? lexeme)
        {
            lexiconV1Implementation.OpenInLexicon(lexeme);
        }

        #region Properties
        public IEnumerable<string> ValidLanguages => lexiconV1Implementation.ValidLanguages;
        #endregion
    }

    internal class WordAnalysesV1ToV2Wrapper : WordAnalysesV2
    {
        private WordAnalyses wordAnalsesV1Implementation;

        internal WordAnalysesV1ToV2Wrapper(WordAnalyses v1Analyses)
        {
            wordAnalsesV1Implementation = v1Analyses;
        }

        /// <summary>
        /// The V1 result is wrapped so it exposes the V2 analysis shape.
        /// </summary>
        public WordAnalysisV2 CreateWordAnalysis(string word, IEnumerable<Lexeme> lexemes)
        {
            return new WordAnalysisV1ToV2Wrapper(wordAnalsesV1Implementation.CreateWordAnalysis(word, lexemes));
        }

        public IEnumerable<WordAnalysisV2> GetWordAnalyses(String word)
        {
            // The Select is lazy; each enumeration builds fresh wrapper objects around the V1
            // analyses.
            return wordAnalsesV1Implementation.GetWordAnalyses(word).Select(a => new WordAnalysisV1ToV2Wrapper(a));
        }

        /// <summary>
        /// Adding and removing are not available through this adapter; callers get
        /// NotSupportedException.
        /// </summary>
        public void AddWordAnalysis(WordAnalysisV2 lexemes)
        {
            throw new NotSupportedException();
        }

        public void RemoveWordAnalysis(WordAnalysisV2 lexemes)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Like GetWordAnalyses, new wrappers are created on every enumeration, so wrapper
        /// instances from two enumerations are distinct objects.
        /// </summary>
        public IEnumerable<WordAnalysisV2> WordAnalyses => wordAnalsesV1Implementation.WordAnalyses.Select(a => new WordAnalysisV1ToV2Wrapper(a));

        public void Save()
        {
            wordAnalsesV1Implementation.Save();
        }
    }

    internal class WordAnalysisV1ToV2Wrapper : WordAnalysisV2
    {
        private WordAnalysis wordAnalysisV1Implementation;

        internal WordAnalysisV1ToV2Wrapper(WordAnalysis v1WordAnalysis)
        {
            wordAnalysisV1Implementation = v1WordAnalysis;
        }

        /// <summary>
        /// Enumeration goes straight to the V1 analysis, so lexeme order is the V1 order.
        /// </summary>
        public IEnumerator<Lexeme> GetEnumerator()
        {
            return wordAnalysisV1Implementation.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Properties
        public string Word => wordAnalysisV1Implementation.Word;
        public Lexeme this[int index] => wordAnalysisV1Implementation[index];
        public int Length => wordAnalysisV1Implementation.Length;
        /// <summary>
        /// V1 analyses supply no id or glosses here, so Id is always null and Glosses is always an
        /// empty sequence.
        /// </summary>
        public string? Id => null;
        public IEnumerable<LanguageText> Glosses => Enumerable.Empty<LanguageText>();
        #endregion
    }
}
