using System.Linq;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
    /// <summary>
    /// Static methods for resolving lexical projects into lexicons or word analyses.
    /// </summary>
    public static class LexiconManager
    {
        /// <summary>
        /// Manages associations to a lexical database.
        /// </summary>
        public static AssociatedProjectManager AssociatedProjectsImplementation = new AssociatedProjectManagerImpl();

        /// <summary>
        /// Gets a lexicon associated with the specified ScrText
        /// </summary>
        /// <param name="scrText">The ScrText associated with the lexicon</param>
        /// <returns>The Lexicon</returns>
        public static LexiconV2? GetAssociatedLexicon(ScrText scrText)
            => AssociatedProjectsImplementation.GetAssociatedLexicon(scrText);

        /// <summary>
        /// Determines whether the given associated lexical project is valid and, if so, obtains its
        /// lexicon plugin.
        /// </summary>
        /// <param name="alp">Configuration information from the project's .ssf.</param>
        /// <param name="langID">Language in use by the calling project.</param>
        /// <param name="lexiconPlugin">Plugin which can be called on to produce a lexicon.</param>
        /// <returns>Result indicating whether the DB is valid and, if not why not.</returns>
        public static LexicalProjectValidationResult IsValidDB(AssociatedLexicalProject alp, string langID,
            out LexiconPluginV2? lexiconPlugin)
        {
            // Results come from a process-wide cache, so a validation result for a project is not
            // rechecked until restart.
            return AssociatedProjectsImplementation.IsValidDB(alp, langID, out lexiconPlugin);
        }

        /// <summary>
        /// Convenience check to see whether an associated lexical project token and a project's language
        /// are valid as initialisers to find a Lexicon and associated plugin.
        /// </summary>
        /// <param name="alp">Token for an associated lexical project.</param>
        /// <param name="langID">Language of the project configured to work with the ALP.</param>
        /// <returns>True if the ALP is valid and also accessible - for instance a valid Fieldworks DB
        /// might not be accessible because of sharing settings.</returns>
        public static bool IsAvailableDB(AssociatedLexicalProject alp, string langID)
            => AssociatedProjectsImplementation.IsAvailableDB(alp, langID);

        /// <summary>
        /// Gets a WordAnalyses associated with the specified ScrText
        /// </summary>
        /// <param name="scrText">The ScrText associated with the WordAnalyses</param>
        /// <returns>The WordAnalyses</returns>
        public static WordAnalysesV2 GetAssociatedWordAnalyses(ScrText scrText)
            => AssociatedProjectsImplementation.GetAssociatedWordAnalyses(scrText);

        /// <summary>
        /// Gets the file lexicon associated with the specified ScrText. This method plugs in
        /// to the V2 lexicon stuff and simply checks the normal file location.
        /// </summary>
        /// <param name="scrText">The ScrText associated with the lexicon</param>
        /// <returns>The Lexicon</returns>
        public static LexiconV2 GetFileLexicon(ScrText scrText)
            => XmlLexicon.Get(scrText);

    }

    /// <summary>
    /// Our main implementation of lexical plugin operations.
    /// </summary>
    internal class AssociatedProjectManagerImpl : AssociatedProjectManager
    {
        /// <summary>
        /// Keyed by "ApplicationType:ProjectId:LanguageID", so each language validated for a
        /// project has its own cached result. Guarded by a lock
        /// because callers may validate concurrently.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<string, LexicalProjectValidationResult> cachedResults = new System.Collections.Generic.Dictionary<string, LexicalProjectValidationResult>();

        public LexiconV2? GetAssociatedLexicon(ScrText scrText)
        {
            var alp = scrText.Settings.AssociatedLexicalProject;
            // NotConfigured means no usable association and yields null; any other non-valid
            // result is reported as an exception so callers can tell misconfiguration from
            // absence.
            var rslt = IsValidDB(alp, scrText.Settings.LanguageID.Id, out var lpi);
            if (rslt == LexicalProjectValidationResult.Valid)
                return lpi.GetLexicon(scrText.Name, alp.ProjectId, scrText.Settings.LanguageID.Id);
            if (rslt != LexicalProjectValidationResult.NotConfigured)
                throw new LexicalProjectValidationException(rslt);

            return null;
        }

        public LexicalProjectValidationResult IsValidDB(AssociatedLexicalProject alp, string langID,
            out LexiconPluginV2? lexiconPlugin)
        {
            lexiconPlugin = null;
            var result = LexicalProjectValidationResult.NotConfigured;
            // An invalid ALP or an unknown application type both give NotConfigured, and in that
            // case the plugin is never asked and nothing is cached.
            if (alp.IsValid && LexiconPluginManager.Default.TryGetLexiconPluginV2(alp.ApplicationType, out lexiconPlugin)
                && lexiconPlugin is not null)
            {   // Only check with the plugin if we have a valid ALP
                var cacheKey = alp.ApplicationType + ":" + alp.ProjectId + ":" + langID;
                lock (cachedResults)
                {
                    // The plugin's validation runs inside the lock, so concurrent callers wait for
                    // it instead of validating the same project twice.
                    if (!cachedResults.TryGetValue(cacheKey, out result))
                    cachedResults[cacheKey] = result = lexiconPlugin.ValidateLexicalProject(alp.ProjectId, langID);
                }
            }
            return result;
        }

        public bool IsAvailableDB(AssociatedLexicalProject alp, string langID)
            => alp.IsValid && IsValidDB(alp, langID, out _) == LexicalProjectValidationResult.Valid;

        public WordAnalysesV2? GetAssociatedWordAnalyses(ScrText scrText)
        {
            var alp = scrText.Settings.AssociatedLexicalProject;
            // Same validation rules as GetAssociatedLexicon: null when not configured, exception
            // on any other failure.
            var rslt = IsValidDB(alp, scrText.Settings.LanguageID.Id, out var lpi);
            if (rslt == LexicalProjectValidationResult.Valid)
                return lpi.GetWordAnalyses(scrText.Name, alp.ProjectId, scrText.Settings.LanguageID.Id);
            if (rslt != LexicalProjectValidationResult.NotConfigured)
                throw new LexicalProjectValidationException(rslt);

            return null;
        }
    }
}
