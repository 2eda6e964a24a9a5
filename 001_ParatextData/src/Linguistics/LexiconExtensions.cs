using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
    public static class LexiconExtensions
    {

        /* Homographs - 
         * Following are a few utilities for maintaining lexicons that contain
         * homographs - lexemes with the same lexical form (e.g. anda-, anda+)
         */

        /// <summary>
        /// Get homographs for a given lexical form and lexeme type. If there are
        /// no lexmemes matching the spec, a new lexeme will be added to the lexicon
        /// and returned
        /// </summary>
        /// <param name="lexicon"></param>
        /// <param name="type"></param>
        /// <param name="lexicalForm"></param>
        /// <returns>Returns all lexemes with the speicifed type and lexical form</returns>
        public static IEnumerable<Lexeme> FindOrCreateHomographs(this LexiconV2 lexicon, LexemeType type, String lexicalForm)
        {
            // FindAllHomographs is materialised once so the emptiness check and the returned list
            // see the same lexemes and the lexicon is not queried twice.
            List<Lexeme> homographs = lexicon.FindAllHomographs(type, lexicalForm).ToList();
            if (!homographs.Any())
            {
                // Never returns an empty sequence: with no match, exactly one new lexeme is
                // created and becomes the only homograph, so callers may rely on at least one
                // element.
                homographs.Add(lexicon.CreateLexeme(type, lexicalForm));
            }

            return homographs;
        }

        public static Lexeme FirstHomograph(this LexiconV2 lexicon, LexemeType type, String lexicalForm)
        {
            // First cannot throw here because FindOrCreateHomographs always yields at least one
            // lexeme; the cost is that a lookup may add a lexeme to the lexicon.
            return lexicon.FindOrCreateHomographs(type, lexicalForm).First();
        }

        public static IEnumerable<SimpleWordAnalysis> BuildAnalyses(this LexiconV2 lexicon, string? word,
            IEnumerable<WordAnalysisData> analyses)
        {
            // An analysis is dropped entirely if any of its lexeme ids no longer resolves in the
            // lexicon, rather than being kept with gaps; the word itself may be null.
            return analyses
                .Select(a => new SimpleWordAnalysis(word, a.LexemeIds.Select(s => lexicon[s])))
                .Where(a => a.All(l => l is not null));
        }

        public static Lexeme FindOrCreateLexemeById(this LexiconV2 lexicon, string id)
        {
            Lexeme result = lexicon[id];
            // Fallback only applies to lexicons whose ids encode the lexeme key; other lexicons
            // return null for an unknown id.
            if ((result is null) && lexicon.EncodesKeyInId)
            {   // It may be that this analysis is from an older version of the
                // project which did not include the homograph in its id. Recreate
                // the key from the id and pass it to the lexicon
                var key = new LexemeKey(null, id);
                // Picks the first homograph and creates one if none exists, so for key-encoding
                // lexicons this method only returns null if the lexicon does.
                result = lexicon.FirstHomograph(key.Type, key.LexicalForm);
            }
            return result;
        }

        /// <summary>
        /// Returns all words related to a given lexeme. Relationships are defined
        /// by other lexemes sharing the same writing language glosses, the same
        /// semantic domains or by explicit lexical relations.
        /// </summary>
        /// <param name="lexicon">the lexicon</param>
        /// <param name="lexeme">the lexeme for which other lexemes are desired</param>
        /// <returns>A sequence of related lexemes</returns>
        public static IEnumerable<RelatedLexeme> GetRelatedLexemes(this LexiconV2 lexicon, Lexeme? lexeme)
        {
            if (lexeme != null)
            {
                // key == language, value == all of the glosses associated with that language
                var validLanguages = new HashSet<string>(lexicon.ValidLanguages);
                // Only glosses in the lexicon's valid languages are kept; languages and gloss
                // texts are both compared case-insensitively, so "Water" and "water" count as the
                // same gloss.
                var languageGlossMap = lexeme.Senses.SelectMany(s => s.Glosses)
                    .Where(g => validLanguages.Contains(g.Language))
                    .GroupBy(g => g.Language)
                    .ToDictionary(g => g.Key, g => new HashSet<string>(g.Select(lt => lt.Text), StringComparer.InvariantCultureIgnoreCase),
                                                                                     StringComparer.InvariantCultureIgnoreCase);

                var semanticDomainNames = new HashSet<string>(lexeme.Senses
                    .SelectMany(s => s.SemanticDomains).Select(sd => sd.Name),
                    StringComparer.InvariantCultureIgnoreCase);

                foreach (var other in GetRelatedLexemes(lexicon, languageGlossMap, semanticDomainNames))
                {
                    // The lexeme itself would match on its own glosses and domains, so it is
                    // filtered out here; explicit lexical relations below are not filtered and are
                    // yielded after the gloss and domain matches.
                    if (!other.Lexeme.Equals(lexeme))
                        yield return other;
                }

                foreach (var relation in lexeme.LexicalRelations)
                {
                    yield return new RelatedLexeme(relation.Lexeme, RelatedLexemeType.Lexical, relation.Name);
                }
            }
        }

        public static IEnumerable<RelatedLexeme> GetRelatedLexemes(this LexiconV2 lexicon, Data.Terms.Term? term)
        {
            // Term glosses are attributed to the current localisation language, so without one
            // there is no language to match against and nothing is returned.
            if (term == null || NetLoc.Localizer.Default?.LocLanguage?.Id == null)
                return Enumerable.Empty<RelatedLexeme>();

            // key == language, value == all of the glosses associated with that language
            var languageGlossMap = new Dictionary<string, HashSet<string>>(StringComparer.InvariantCultureIgnoreCase);
            var locLang = NetLoc.Localizer.Default.LocLanguage;
            // A term gloss such as "water;;sea" splits into {"water", "sea"}; empty pieces are
            // dropped so they cannot match empty lexicon glosses.
            languageGlossMap[locLang.Id] = new HashSet<string>(term.Gloss.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries), StringComparer.InvariantCultureIgnoreCase);

            return GetRelatedLexemes(lexicon, languageGlossMap, new HashSet<string>(term.SemanticDomains, StringComparer.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Used by GetRelatedLexemes to look up lexicons by related source; either via explicit glosses
        /// or semantic domains
        /// </summary>
        private static IEnumerable<RelatedLexeme> GetRelatedLexemes(LexiconV2 lexicon,
            Dictionary<string, HashSet<string>> glosses,
            HashSet<string> semanticDomainNames)
        {
            // Map project language ID to project language name
            var mapping = new Dictionary<string, string>();
            // Only languages used by some accessible project are compared; the first project found
            // for a language ID supplies its display name.
            foreach (var scrText in ScrTextCollection.ScrTexts(IncludeProjects.AllAccessible).Where(st => !string.IsNullOrEmpty(st.Settings.LanguageID.Id)))
            {
                if (!mapping.ContainsKey(scrText.Settings.LanguageID.Id))
                    mapping[scrText.Settings.LanguageID.Id] = scrText.DisplayLanguageName;
            }

            // Grapheme lexemes are never reported as related.
            foreach (var otherLexeme in lexicon.Lexemes.Where(l => l.Type != LexemeType.Grapheme))
            {
                foreach (var sense in otherLexeme.Senses)
                {
                    // ToDictionary throws if a sense has two glosses in the same language, so each
                    // sense is assumed to carry at most one gloss per language.
                    var senseGlosses = sense.Glosses.ToDictionary(lt => lt.Language, lt => lt.Text);
                    foreach (var language in lexicon.ValidLanguages.Where(mapping.ContainsKey))
                    {
                        // is there a common gloss for this language
                        if (senseGlosses.TryGetValue(language, out var gloss) &&
                            glosses.TryGetValue(language, out var matchingGlosses) &&
                            matchingGlosses.Contains(gloss))
                        {
                            yield return new RelatedLexeme(otherLexeme, RelatedLexemeType.Gloss, gloss);
                            // At most one gloss match is reported per sense, even if several
                            // languages share a gloss; semantic domain matches are still checked
                            // afterwards.
                            break;
                        }
                    }

                    foreach (var domain in sense.SemanticDomains)
                    {
                        // is there a common semantic domain name
                        if (semanticDomainNames.Contains(domain.Name))
                        {
                            // Every shared domain in a sense yields its own entry, so one lexeme
                            // can appear several times, once per matching sense, gloss or domain.
                            yield return new RelatedLexeme(otherLexeme, RelatedLexemeType.SemanticDomain,
                                domain.Name);
                        }
                    }
                }
            }
        }

        public static string InterlinearDisplayString(this Lexeme lexeme)
        {
            switch (lexeme.Type)
            {
                case LexemeType.Stem:
                    return "/" + lexeme.LexicalForm + "/";
                case LexemeType.Word:
                case LexemeType.Grapheme:
                    return lexeme.LexicalForm;
                case LexemeType.Suffix:
                    // Empty affixes give an empty string instead of a lone "-" or "<>".
                    return lexeme.LexicalForm.Length <= 0 ? "" : "-" + lexeme.LexicalForm;
                case LexemeType.Prefix:
                    return lexeme.LexicalForm.Length <= 0 ? "" : lexeme.LexicalForm + "-";
                case LexemeType.Infix:
                    return lexeme.LexicalForm.Length <= 0 ? "" : "<" + lexeme.LexicalForm + ">";
                case LexemeType.Phrase:
                    return "[" + lexeme.LexicalForm + "]";
                default:
                    // Types without a display rule show the lexeme id.
                    return lexeme.Id;
            }
        }

        public static string InterlinearDisplayString(this WordAnalysis wordAnalysis)
        {
            var stringBuilder = new StringBuilder();
            foreach (var lexeme in wordAnalysis)
            {
                switch (lexeme.Type)
                {
                    case LexemeType.Prefix:
                        // Prefixes bind to the following morpheme ("un+ "), suffixes to the
                        // preceding one ("+ed "), and infixes add no space; e.g. prefix "un", stem
                        // "do" gives "un+ do".
                        stringBuilder.Append(lexeme.LexicalForm + "+ ");
                        break;
                    case LexemeType.Suffix:
                        stringBuilder.Append("+" + lexeme.LexicalForm + " ");
                        break;
                    case LexemeType.Infix:
                        stringBuilder.Append("<" + lexeme.LexicalForm + ">");
                        break;
                    default:
                        stringBuilder.Append(lexeme.LexicalForm + " ");
                        break;
                }
            }
            // Removes the trailing space left after the last morpheme.
            return stringBuilder.ToString().TrimEnd();
        }
    }
}
