/*
 * Matches a search string against phrases of text in one of two modes, chosen once by the
 * constructor. One mode compares sequences of word and stem lexemes produced by a LexicalAnalyser.
 * The other runs a regular expression built from the search string, the project's prefix and
 * suffix lists, and wildcards. Phrase objects carry the text and, when given an analyser, its root
 * sequence; IsMatch, GetMatches and ReplaceMatch compare those roots with the search string's
 * roots or run the regex on the text. IsDirty tells a caller whether the inputs a matcher was
 * built from have changed since construction.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PtxUtils;

namespace Paratext.Data.Linguistics
{
	public sealed class MorphologicalMatcher
	{
		/// <summary>
		/// Set only in morphological mode; a non-null value routes IsMatch and GetMatches to root
		/// comparison.
		/// </summary>
		private readonly LexicalAnalyser analyser;
		private readonly ScrText scrText;
		/// <summary>
		/// The affix lists are captured only in regex mode, even when affix matching is off, so
		/// IsDirty can compare them with the project's current settings.
		/// </summary>
		private readonly List<string> suffixes;
		private readonly List<string> prefixes;
		private readonly string searchString;
		/// <summary>
		/// Analyses of the search string at construction; IsDirty compares fresh analyses with
		/// these to notice lexicon changes.
		/// </summary>
		private readonly List<global::Paratext.LexicalContracts.WordAnalysis> segments;

		/// <summary>
		/// Null in morphological mode.
		/// </summary>
		private readonly Regex regex;

		/// <summary>
		/// Root sequence of the search string, with standalone wildcard words inserted as wildcard
		/// roots.
		/// </summary>
		private readonly List<RootInfo> searchStringMorphology;

		private readonly bool doMorphologicalMatching;

		public MorphologicalMatcher(string searchString, ScrText scrText,
			LexicalAnalyser analyser, bool doMorphologicalSearching)
		{
			this.scrText = scrText;
			this.searchString = searchString;
			doMorphologicalMatching = doMorphologicalSearching;
			// Morphological mode needs an analyser, the flag, and only standalone wildcards, so a
			// search such as "walk*" falls back to the regex. With the flag off, the regex gets
			// empty affix lists and words match only as typed, apart from wildcards.
			if (analyser != null && !HasAttachedWildcards(searchString) && doMorphologicalSearching)
			{
				this.analyser = analyser;
				segments = analyser.GetWordAnalyses(searchString).ToList();
				searchStringMorphology = GetRoots(searchString, analyser, true);
			}
			else
			{
				suffixes = scrText.Settings.WordSuffixesList;
				prefixes = scrText.Settings.WordPrefixesList;
				regex = CreateRegex(searchString, scrText,
					doMorphologicalSearching ? prefixes : new List<string>(),
					doMorphologicalSearching ? suffixes : new List<string>());
			}
		}

		/// <summary>
		/// Returns true when the analyser instance or the flag differs from construction. Otherwise
		/// it re-checks the active mode's inputs: fresh word analyses in morphological mode, or the
		/// settings' affix lists in regex mode.
		/// </summary>
		public bool IsDirty(LexicalAnalyser newAnalyser, bool newDoMorphMatching)
		{
			if (analyser != newAnalyser || doMorphologicalMatching != newDoMorphMatching)
				return true;

			if (analyser != null)
				return !analyser.GetWordAnalyses(searchString).SequenceEqual(segments);

			return !scrText.Settings.WordSuffixesList.SequenceEqual(suffixes)
				|| !scrText.Settings.WordPrefixesList.SequenceEqual(prefixes);
		}

		public bool IsMatch(Phrase phrase)
		{
			// In morphological mode the phrase must have been built with an analyser so its
			// PhraseMorphology is set; one match anywhere is enough.
			if (analyser != null && searchStringMorphology != null)
			{
				return FindSearchStringRoot(phrase.PhraseMorphology, searchStringMorphology, 0).StartIndex != -1;
			}
			// Regexes for normal searches carry a one-second timeout; on timeout a warning is
			// traced and the phrase counts as not matching.
			try
			{
				return regex.IsMatch(phrase.SurfaceForm);
			}
			catch (RegexMatchTimeoutException)
			{
				Trace.TraceWarning("Regular expression timeout.\nSearch Text: {0}\nRegex expr: {1}", phrase.SurfaceForm, regex);
			}

			return false;
		}

		/// <summary>
		/// replace all matches in the given string
		/// </summary>
		public string ReplaceMatch(Phrase phrase, Func<string, string, int, string> evaluator)
		{
			// Matches never overlap and are applied first to last. offset holds the total length
			// change of earlier replacements, so each original index lands correctly in the
			// growing result. Example: in "a b a", matches at 0 and 4 replaced by "xyz" make
			// offset 2, so the second is replaced at index 6. The evaluator receives the current
			// result, the text matched in the unchanged surface form, and the adjusted index.
			string result = phrase.SurfaceForm;
			int offset = 0;
			foreach (StringRange match in GetMatches(phrase).OrderBy(r => r.Index))
			{
				string matchedText = match.Substring(phrase.SurfaceForm);
				string replacement = evaluator(result, matchedText, (match.Index + offset));
				result = result.Substring(0, match.Index + offset) + replacement
					+ result.Substring(match.End + offset);
				offset += replacement.Length - matchedText.Length;
			}
			return result;
		}

		/// <summary>
		/// returns a sequence of matched ranges found in the given text
		/// </summary>
		public IEnumerable<StringRange> GetMatches(Phrase phrase)
		{
			// An iterator: nothing is matched until the caller enumerates.
			string s = phrase.SurfaceForm;

			if (analyser != null && searchStringMorphology != null)
			{
				List<RootInfo> phraseRoots = phrase.PhraseMorphology;
				List<PhraseMatchRange> foundMatchesInPhrase = new List<PhraseMatchRange>();
				int start = 0;
				while (true)
				{
					var range = FindSearchStringRoot(phraseRoots, searchStringMorphology, start);
					if (!range.IsValid)
						break;
					foundMatchesInPhrase.Add(range);
					// Each search resumes at the root after the previous match's last root.
					start = range.EndIndex + 1;
				}

				if (foundMatchesInPhrase.Count == 0)
					yield break;

				// send the matched ranges in reverse order, so that way if the consumer is
				// doing replacements, it works best to do them from last to first.
				for (int i = foundMatchesInPhrase.Count - 1; i >= 0; i--)
				{
					var foundMatchInPhrase = foundMatchesInPhrase[i];
					var r1 = phraseRoots[foundMatchInPhrase.StartIndex];
					var r2 = phraseRoots[foundMatchInPhrase.EndIndex];
					// The range runs from the start of the first matched root's text to the end of
					// the last, covering any text between them.
					yield return new StringRange(r1.RootRange.Index, r2.RootRange.End - r1.RootRange.Index);
				}
			}
			else
			{
				// Matches are gathered into a list first because C# forbids yield return inside a
				// try block that has a catch; matches found before a timeout are still returned.
				var matchList = new List<StringRange>();
				try
				{
					foreach (Match m in regex.Matches(s))
						matchList.Add(new StringRange(m.Index, m.Length));
				}
				catch (RegexMatchTimeoutException)
				{
					Trace.TraceWarning("Regular expression timeout.\nSearch Text: {0}\nRegex expr: {1}", s, regex);
				}

				foreach (var range in matchList)
					yield return range;
			}
		}

		/// <summary>
		/// Builds the pattern word by word. A lookbehind and lookahead at the ends keep a match
		/// from starting or ending inside a word, and word patterns are joined by the categorizer's
		/// word-break pattern.
		/// </summary>
		private static Regex CreateRegex(string searchString, ScrText scrText,
			List<string> prefixes, List<string> suffixes)
		{
			var cc = scrText.CharacterCategorizer;

			var regexString = new StringBuilder();
			// When the search starts with a character that forms a word by itself, the text
			// matches literally, with each escaped wildcard turned into any run of word text; no
			// boundary checks are added and there is no timeout.
			if (searchString.Length > 0
				&& CharacterCategorizer.IsSingleCharacterWord(searchString[0]))
			{
				regexString.Append(Regex.Escape(searchString).Replace(
					"\\" + CharacterCategorizer.WildcardString, $"({cc.WordRegex})*"));
				return new Regex(regexString.ToString(),
					RegexOptions.Compiled);
			}

			regexString.AppendFormat("(?<!{0})", SimpleWordFormingCharRegex(cc));

			var words = cc.SplitWords(searchString, true).ToArray();
			// A standalone single wildcard becomes one optional word, followed by a break unless
			// it is the last search word.
			for (int i = 0; i < words.Length; i++)
			{
				// We do everything after converting to lowercase: this allow matching
				// case insensitively while considering prefixes/suffixes that may have originally
				// been in a different case.
				words[i] = cc.ToLower(words[i]);
				// Handle wildcards
				if (words[i] == CharacterCategorizer.WildcardString)
				{
					// Offset wildcards to not get trailing whitespace, since it's the cleanest result for a wildcard.
					regexString.AppendFormat("({0}({1}))?", SimpleWordRegex(cc), (i < words.Length - 1) ? cc.WordBreakRegex : "");
				}
				else if (words[i] == CharacterCategorizer.WildcardMultipleWordsString)
				{
					// Matches zero or more whole words, each followed by a break.
					regexString.AppendFormat("(({0})({1}))*", SimpleWordRegex(cc), cc.WordBreakRegex);
				}
				else
				{
					string patRegex;
					// The slash marks alternatives only when it isn't word-forming and appears
					// once, inside the word. Example: "red/blue" matches "red blue" or "blue red".
					var forwardSlashedPostionInPatern = !cc.IsWordFormingCharacter(@"/"[0], true) ? words[i].IndexOf('/') : -1;
					if (forwardSlashedPostionInPatern > 0
						&& forwardSlashedPostionInPatern < words[i].Length - 1
						&& forwardSlashedPostionInPatern == words[i].LastIndexOf('/'))
					{
						// If there is only one slash, and it is not at the beginning or end
						// then search in either order
						string pat1 = WordPatternRegex(words[i].Substring(0, forwardSlashedPostionInPatern),
							prefixes, suffixes, cc);
						string pat2 = WordPatternRegex(words[i].Substring(forwardSlashedPostionInPatern + 1),
							prefixes, suffixes, cc);
						patRegex = String.Format("(({0}{2}{1})|({1}{2}{0}))", pat1, pat2, cc.WordBreakRegex);
					}
					else
					{
						patRegex = WordPatternRegex(words[i], prefixes, suffixes, cc);
					}

					// The atomic group stops the engine from backtracking into a word and its
					// break once matched, which limits backtracking across words.
					if (i < words.Length - 1)
					{
						// not last word, so add word break
						regexString.AppendFormat(
							"(?>{0}{1})", patRegex, cc.WordBreakRegex);
					}
					else // last word - don't add the break as it leaves trailing white space
					{
						regexString.Append(patRegex);
					}
				}
			}

			regexString.AppendFormat("(?!{0})", SimpleWordFormingCharRegex(cc));

			return new Regex(regexString.ToString(),
				RegexOptions.None, TimeSpan.FromSeconds(1));
		}

		/// <summary>
		/// A leading or trailing wildcard becomes an optional run of word-forming characters on
		/// that side, and the first inner wildcard becomes one between the text around it. Example:
		/// "*walk*" gives optional word characters, walk, optional word characters. Patterns with a
		/// wildcard skip affix expansion; plain words go to CreateWordRegex.
		/// </summary>
		private static string WordPatternRegex(string pattern,
			IEnumerable<string> prefixList, IEnumerable<string> suffixList, CharacterCategorizer cc)
		{
			// Pattern can be thought as having 3 parts: beginning, middle and ending.
			// The middle portion is required and the beginning and ending portions are optional.
			var beginRegex = "";
			var midRegex = "";
			var midWildcardRegex = "";
			var afterStarRegex = "";
			var lastSubPart = "";

			// Check the beginning
			if (pattern.StartsWith(CharacterCategorizer.WildcardString, StringComparison.Ordinal))
			{
				pattern = pattern.Substring(1);
				beginRegex = "(" + SimpleWordRegex(cc) + ")?";
			}

			// Check the end
			if (pattern.EndsWith(CharacterCategorizer.WildcardString, StringComparison.Ordinal))
			{
				pattern = pattern.Substring(0, pattern.Length - 1);
				lastSubPart = "(" + SimpleWordRegex(cc) + ")?";
			}

			// Check the middle
			var midStarPosition = pattern.IndexOf(CharacterCategorizer.WildcardString[0]);
			if (midStarPosition > 0)
			{
				midWildcardRegex = "(" + SimpleWordRegex(cc) + ")?";
				midRegex = cc.CreateCaseInsensitiveRegex(pattern.Substring(0, midStarPosition));
				afterStarRegex = cc.CreateCaseInsensitiveRegex(pattern.Substring(midStarPosition + 1));
			}
			else if (beginRegex + lastSubPart != "")
			{
				midRegex = cc.CreateCaseInsensitiveRegex(pattern);
			}

			// If the pattern has wildcards, use the wildcard pattern
			if (midRegex != "")
				return beginRegex + midRegex + midWildcardRegex + afterStarRegex + lastSubPart;

			// Otherwise, use a regex based upon prefixes and suffixes.
			return CreateWordRegex(pattern, prefixList, suffixList, cc);
		}

		/// <summary>
		/// Builds prefix rules, stem and suffix rules in one group; the stem is the word minus its
		/// longest matching prefix and suffix parts. Example: "walk" with single suffixes "s" and
		/// "ed" gives roughly (walk(s|ed)?), matching walk, walks and walked.
		/// </summary>
		private static string CreateWordRegex(string word, IEnumerable<string> prefixList,
			IEnumerable<string> suffixList, CharacterCategorizer cc)
		{
			// Create regex to match the prefix if there is any
			string longestPrefixMatch;
			var prefixRegEx = CreateAffixRegEx(prefixList, word, true, cc,
				(w, prefix) => w.StartsWith(prefix, StringComparison.Ordinal)
					&& !w.Equals(prefix, StringComparison.Ordinal), out longestPrefixMatch);
			// Create regex to match the suffix if there is any
			string longestSuffixMatch;
			var suffixRegEx = CreateAffixRegEx(
				suffixList.Where(suffix => !suffix.Contains('&')), // Rules can't be used; this is a simple search string
				word, false, cc,
				(w, suffix) => w.EndsWith(suffix, StringComparison.Ordinal)
					&& !w.Equals(suffix, StringComparison.Ordinal), out longestSuffixMatch);

			// Don't bother matching both a prefix and suffix if they overlap in the same word
			if (longestPrefixMatch.Length + longestSuffixMatch.Length >= word.Length)
				prefixRegEx = suffixRegEx = longestSuffixMatch = longestPrefixMatch = "";

			// When the longest prefix and suffix together cover the word, both are dropped and the
			// whole word becomes the stem.
			var mid = word.Substring(longestPrefixMatch.Length,
				word.Length - longestSuffixMatch.Length - longestPrefixMatch.Length);

			var wordPatRegex = new StringBuilder();
			wordPatRegex.Append('(');
			wordPatRegex.Append(prefixRegEx);
			wordPatRegex.Append(cc.CreateCaseInsensitiveRegex(mid));
			wordPatRegex.Append(suffixRegEx);
			wordPatRegex.Append(')');

			// Add any suffixes with rules, such that "x | x&y":
			// x followed by any normal suffix or x followed by y
			var rulesSuffixList = suffixList.Where(suffix => suffix.Contains('&')).ToList();
			// Each '&' suffix adds an alternative: the base pattern, then the suffix with every
			// '&' replaced by the base pattern, inserted as regex text without escaping. Example:
			// "-&" matches forms like walk-walk.
			if (rulesSuffixList.Count > 0)
			{
				var noRuleRegex = wordPatRegex.ToString();
				wordPatRegex.Clear();
				wordPatRegex.Append('(');
				wordPatRegex.Append(noRuleRegex);
				foreach (var ruleSuffix in rulesSuffixList)
				{
					wordPatRegex.Append("|(");
					wordPatRegex.Append(noRuleRegex);
					wordPatRegex.Append(ruleSuffix.Replace("&", noRuleRegex));
					wordPatRegex.Append(')');
				}

				wordPatRegex.Append(')');
			}

			return wordPatRegex.ToString();
		}

		/// <summary>
		/// Go through the prefixes/suffixes and find out acceptable combinations for our search
		/// eg. Rule is (ante|anti)(osmotics|osmotic)
		/// Goal is to find ante/anti and osmotics/osmotic
		/// </summary>
		private static string CreateAffixRegEx(IEnumerable<string> affixList, string word,
			bool isPrefixMatch, CharacterCategorizer cc, Func<string, string, bool> affixMatches,
			out string longestAffixMatch)
		{
			// Returns an alternation of affix rules, or an empty string when none apply. Example:
			// "antibody" with prefix sets "ante/anti" and "an/in" gives longest match "anti". Each
			// set is extended by the rest of that match, yielding (ante|anti) and (anti|inti), so
			// every alternative covers the same span and the stem is "body".
			var rules = new List<string[]>();
			longestAffixMatch = "";

			// Skip any suffix/prefix rules that have nothing in them
			foreach (var affixSet in affixList.Select(affixSetStr => affixSetStr.Split('/')))
			{
				// Single affixes are kept without testing the word; a slash set is kept when any
				// part is a proper prefix or suffix of it.
				if (affixSet.Length == 1)
				{
					if (affixSet[0].Length > 0)
						rules.Add(affixSet);
				}
				else
				{
					// Filter out any prefixe/suffix parts that may work in this regex
					foreach (var affixPart in affixSet.Where(affixPart => affixMatches(word, affixPart)))
					{
						// Contains compares array references, so this only stops one set being
						// added again for a second matching part.
						if (!rules.Contains(affixSet))
							rules.Add(affixSet);
						if (affixPart.Length > longestAffixMatch.Length)
							longestAffixMatch = affixPart;
					}
				}
			}

			// Fast out if there are no rules
			if (rules.Count == 0)
				return "";

			// Paranoid setup of logic optimization
			var someRuleHasNoOptionalChar = false;
			// If any slash set matched, the group is mandatory and single affixes become optional
			// inside it; with only single affixes, the trailing '?' makes the whole group
			// optional.
			var needMandatoryAffix = rules.Any(set => set.Length > 1);

			// Create regex for the normal suffix/prefix and any possible rules
			var rulesRegexBuilder = new StringBuilder();
			rulesRegexBuilder.Append('(');
			foreach (var set in rules)
			{
				if (set.Length > 1)
				{
					var prefixOrSuffixPart = "";
					foreach (var affixPart in set.Where(affixPart => affixMatches(word, affixPart)))
					{
						if (affixPart.Length > prefixOrSuffixPart.Length)
							prefixOrSuffixPart = affixPart;
					}
					// someRuleHasNoOptionalChar acts as a "not the first rule" flag that places
					// '|' between alternatives.
					if (someRuleHasNoOptionalChar)
						rulesRegexBuilder.Append('|');
					var hasFirstInSetAlready = false;
					rulesRegexBuilder.Append('(');
					foreach (string rule in set)
					{
						if (hasFirstInSetAlready)
							rulesRegexBuilder.Append('|');
						// Prefix rules get the rest of the longest match appended, and suffix
						// rules get its front prepended.
						var fullRule = isPrefixMatch ?
							rule + longestAffixMatch.Substring(prefixOrSuffixPart.Length) :
							longestAffixMatch.Substring(0, longestAffixMatch.Length - prefixOrSuffixPart.Length) + rule;
						rulesRegexBuilder.Append(cc.CreateCaseInsensitiveRegex(fullRule));
						hasFirstInSetAlready = true;
					}
					rulesRegexBuilder.Append(')');
					someRuleHasNoOptionalChar = true;
				}
				else
				{
					if (someRuleHasNoOptionalChar)
						rulesRegexBuilder.Append('|');
					var preOrSufRegex = needMandatoryAffix ?
						"(" + cc.CreateCaseInsensitiveRegex(set[0]) + ")?" :
						cc.CreateCaseInsensitiveRegex(set[0]);
					var affixRegex = cc.CreateCaseInsensitiveRegex(longestAffixMatch);
					rulesRegexBuilder.Append(isPrefixMatch ? (preOrSufRegex + affixRegex) : (affixRegex + preOrSufRegex));
					someRuleHasNoOptionalChar = true;
				}
			}
			rulesRegexBuilder.Append(')');
			if (!needMandatoryAffix)
				rulesRegexBuilder.Append('?');

			return rulesRegexBuilder.ToString();
		}

		/// <summary>
		/// One or more word-forming characters.
		/// </summary>
		private static string SimpleWordRegex(CharacterCategorizer cc)
		{
			return SimpleWordFormingCharRegex(cc) + "+";
		}

		/// <summary>
		/// Letters, combining marks and modifier letters form words, plus the categorizer's
		/// word-medial pattern when one is defined.
		/// </summary>
		private static string SimpleWordFormingCharRegex(CharacterCategorizer cc)
		{
			// Note: inlining strings is highly preferable over using string.Format(), since
			// it does a highly expensive analysis of the format string
			if (string.IsNullOrEmpty(cc.WordMedialRegex))
				return "[\\p{L}\\p{Mn}\\p{Mc}\\p{Lm}]";
			return "([\\p{L}\\p{Mn}\\p{Mc}\\p{Lm}]|" + cc.WordMedialRegex + ")";
		}

		/// <summary>
		/// Produces one RootInfo per analysed span, keeping only Word and Stem lexemes and dropping
		/// guesses. Consecutive analyses of one text range count as alternatives, and the one with
		/// the most morphemes wins, the first on a tie.
		/// </summary>
		private static List<RootInfo> GetRoots(string text, LexicalAnalyser analyser, bool allowWildcards)
		{
			var roots = new List<RootInfo>();
			var morphResults = analyser.AnalyseText(text, false).Where(lc => !lc.IsGuess).ToList();
			if (morphResults.Count == 0)
				return roots;
			var possibleRoot = morphResults[0];
			foreach (var morphResult in morphResults.Skip(1))
			{
				if (!possibleRoot.TextRange.Equals(morphResult.TextRange))
				{
					roots.Add(new RootInfo(
						possibleRoot.Morphology.Where(
							lex => lex.Type == global::Paratext.LexicalContracts.LexemeType.Word || lex.Type == global::Paratext.LexicalContracts.LexemeType.Stem),
						possibleRoot.TextRange));
				}
				if (!possibleRoot.TextRange.Equals(morphResult.TextRange)
					|| morphResult.Morphology.Count() > possibleRoot.Morphology.Count())
				{
					possibleRoot = morphResult;
				}
			}
			// The last candidate is never followed by a different range inside the loop, so it is
			// added here.
			roots.Add(new RootInfo(
				possibleRoot.Morphology.Where(
					lex => lex.Type == global::Paratext.LexicalContracts.LexemeType.Word || lex.Type == global::Paratext.LexicalContracts.LexemeType.Stem),
				possibleRoot.TextRange));
			if (allowWildcards)
			{
				// Splits on spaces only. A word starting with the wildcard character is inserted
				// at its word position, clamped to the list length, with an empty range. Example:
				// "go * home" turns roots [go, home] into [go, *, home].
				var searchStringWords = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				for (var wordIndex = 0; wordIndex < searchStringWords.Length; wordIndex++)
				{
					if (searchStringWords[wordIndex][0] == CharacterCategorizer.WildcardString[0])
					{
						roots.Insert(Math.Min(wordIndex, roots.Count),
							new RootInfo(new[] { new WildcardLexeme(searchStringWords[wordIndex]) }, default(StringRange)));
					}
				}
			}
			return roots;
		}

		/// <summary>
		/// Inclusive indexes into a phrase's root list; -1 marks no match.
		/// </summary>
		private struct PhraseMatchRange
		{
			public readonly int StartIndex;
			public readonly int EndIndex;

			public PhraseMatchRange(int startIndex, int endIndex)
			{
				StartIndex = startIndex;
				EndIndex = endIndex;
			}

			public bool IsValid => StartIndex != -1 && EndIndex >= StartIndex;

			public override string ToString()
			{
				return $"{StartIndex}-{EndIndex}";
			}
		}

		/// <summary>
		/// GetHashCode throws, so instances can't be used in hash-based collections.
		/// </summary>
		internal sealed class RootInfo
		{
			[UsedImplicitly]
			public readonly global::Paratext.LexicalContracts.Lexeme[] Lexemes;
			[UsedImplicitly]
			public readonly StringRange RootRange;

			public RootInfo(IEnumerable<global::Paratext.LexicalContracts.Lexeme> lexemes, StringRange rootRange)
			{
				Lexemes = lexemes.ToArray();
				RootRange = rootRange;
			}

			/// <summary>
			/// A root is a wildcard when its first lexeme's form is a wildcard string, as GetRoots
			/// builds them.
			/// </summary>
			public bool MatchOne => Lexemes.Length > 0 && Lexemes[0].LexicalForm == CharacterCategorizer.WildcardString;

			public bool MatchMany => Lexemes.Length > 0 && Lexemes[0].LexicalForm == CharacterCategorizer.WildcardMultipleWordsString;

			public override bool Equals(object obj)
			{
				var ri2 = ((RootInfo)obj);
				return Lexemes.SequenceEqual(ri2.Lexemes);
			}

			public override int GetHashCode()
			{
				throw new NotImplementedException();
			}

			public override string ToString()
			{
				return string.Join(" ", Lexemes.Select(l => l.LexicalForm));
			}
		}

		public sealed class Phrase
		{
			internal readonly List<RootInfo> PhraseMorphology;
			internal readonly string SurfaceForm;

			/// <summary>
			/// Roots are computed once here, so repeated matching does not reanalyse the text.
			/// </summary>
			public Phrase(string phrase, LexicalAnalyser analyser)
			{
				SurfaceForm = phrase;
				if (analyser != null)
				{
					PhraseMorphology = GetRoots(phrase, analyser, false);
				}
			}
		}

		/// <summary>
		/// Returns the first window of phrase roots, from phraseRootStartIndex on, that fits the
		/// search roots; a single wildcard covers zero or one root, a multiple-word one up to 1000.
		/// Example: [go, *, home] against [we, go, to, home] fails at 0; from 1, go matches and
		/// home is found at 3, within 1 of 2, giving 1-3.
		/// </summary>
		private static PhraseMatchRange FindSearchStringRoot(IList<RootInfo> phraseSeq, IList<RootInfo> searchStringSeq,
			int phraseRootStartIndex)
		{
			if (searchStringSeq.Count == 0)
				return new PhraseMatchRange(-1, -1);

			if (searchStringSeq[0].MatchMany || searchStringSeq.Last().MatchMany)
				throw new InvalidOperationException("Matching multiple words at the start or end of the search string is not allowed");

			var nonWildcards = searchStringSeq.Count(ri => !ri.MatchOne && !ri.MatchMany);
			// Starts stop once fewer roots remain than the search has specific roots; 4 roots and
			// 2 specific allow starts 0 to 2.
			for (int phraseIndex = phraseRootStartIndex; phraseIndex < phraseSeq.Count - nonWildcards + 1; phraseIndex++)
			{
				bool match = true;
				var currentP = phraseIndex;
				for (int i = 0; i < searchStringSeq.Count && match;)
				{
					// Running out of phrase roots still matches when only single wildcards remain,
					// since each may match nothing.
					if (currentP >= phraseSeq.Count)
					{
						match = searchStringSeq.Skip(i).All(ren => ren.MatchOne);
						break;
					}

					int nextMatchIndex;
					int maxFindDistance = GetMaxMatchDistance(searchStringSeq, i, out nextMatchIndex);
					if (maxFindDistance > 0)
					{
						if (nextMatchIndex == -1)
						{
							// Only wildcards remain, so the match extends over up to that many
							// roots, clamped to the phrase end, and is accepted.
							currentP = Math.Min(phraseSeq.Count, currentP + maxFindDistance);
							break;
						}
						var nextP = FindNextMatch(phraseSeq, currentP, searchStringSeq[nextMatchIndex],
							maxFindDistance);
						if (nextP == -1)
						{
							match = false;
						}
						// After a failure currentP is -1, but the loop ends before it is used.
						currentP = nextP;
						i = nextMatchIndex;
					}
					else
					{
						if (!RootsMatch(phraseSeq[currentP], searchStringSeq[i]))
						{
							match = false;
						}
						currentP++;
						i++;
					}
				}
				if (match) return new PhraseMatchRange(phraseIndex, currentP - 1);
			}
			return new PhraseMatchRange(-1, -1);
		}

		/// <summary>
		/// Takes the first root at or after startIndex equal to desiredRoot, accepted only within
		/// maxMatchDistance.
		/// </summary>
		private static int FindNextMatch(IList<RootInfo> phraseSeq, int startIndex, RootInfo desiredRoot, int maxMatchDistance)
		{
			int matchPos = -1;
			for (int currentP = startIndex; currentP < phraseSeq.Count; currentP++)
			{
				if (RootsMatch(phraseSeq[currentP], desiredRoot))
				{
					matchPos = currentP;
					break;
				}
			}
			if (matchPos == -1 || matchPos > startIndex + maxMatchDistance)
			{
				return -1;
			}
			return matchPos;
		}

		/// <summary>
		/// Sums consecutive wildcard widths from currentIndex and reports the next specific root's
		/// index, or -1; 0 means the current item is specific.
		/// </summary>
		private static int GetMaxMatchDistance(IList<RootInfo> searchStringSeq, int currentIndex, out int nextMatchIndex)
		{
			nextMatchIndex = -1;
			int maxMatchDistance = 0;
			for (int i = currentIndex; i < searchStringSeq.Count; i++)
			{
				if (searchStringSeq[i].MatchMany)
				{
					maxMatchDistance += 1000;
				}
				else if (searchStringSeq[i].MatchOne)
				{
					maxMatchDistance++;
				}
				else
				{
					// Search for next specific match
					nextMatchIndex = i;
					break;
				}
			}
			return maxMatchDistance;
		}

		/// <summary>
		/// Lexeme types are not compared, only counts and forms, ignoring case.
		/// </summary>
		private static bool RootsMatch(RootInfo ri1, RootInfo ri2)
		{
			if (ri1.Lexemes.Length != ri2.Lexemes.Length)
				return false;
			return !ri1.Lexemes.Where(
				(lex, ind) => !string.Equals(ri2.Lexemes[ind].LexicalForm, lex.LexicalForm, StringComparison.OrdinalIgnoreCase))
				.Any();
		}

		// semantic wildcards are only allowed to be set off by spaces ,
		// attached wild cards will be treated as regex wildcard (C# style, not lucene style)
		private static bool HasAttachedWildcards(string searchString)
		{
			// Example: "walk* here" counts as attached and forces regex mode, while "go * home"
			// and "go ** home" do not.
			return searchString.Split(' ').Any(w => w != "*" && w != "**" && w.Contains('*'));
		}

		/// <summary>
		/// Minimal lexeme carrying only a wildcard's text; only Id, Type and LexicalForm are
		/// usable, the rest throw.
		/// </summary>
		private sealed class WildcardLexeme : global::Paratext.LexicalContracts.Lexeme
		{
			public WildcardLexeme(string form)
			{
				LexicalForm = form;
			}

			public string Id => LexicalForm;
			public global::Paratext.LexicalContracts.LexemeType Type => global::Paratext.LexicalContracts.LexemeType.Stem;
			public string LexicalForm { get; private set; }
			public string DisplayString => throw new NotImplementedException();
			public string CitationForm => throw new NotImplementedException();
			public int HomographNumber => throw new NotImplementedException();
			public IEnumerable<global::Paratext.LexicalContracts.LexiconSense> Senses => throw new NotImplementedException();
			public global::Paratext.LexicalContracts.LexiconSense AddSense()
			{
				throw new NotImplementedException();
			}

			public void RemoveSense(global::Paratext.LexicalContracts.LexiconSense sense)
			{
				throw new NotImplementedException();
			}

			public IEnumerable<global::Paratext.LexicalContracts.LexicalRelation> LexicalRelations => throw new NotImplementedException();
			public IEnumerable<string> AlternateForms => throw new NotImplementedException();
		}
	}
}
