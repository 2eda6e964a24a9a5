using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using NetLoc;
using Paratext.Data.Languages;
using Paratext.Data.StudyBible;
using PtxUtils;
using SIL.WritingSystems;
using PtxUtils.Progress;
using SIL.Scripture;

namespace Paratext.Data.Words
{
	/// <summary>
	/// Tracks the occurrences of a single word in a single Scripture text
	/// </summary>
	public sealed class WordOccurrences
	{
		/// <summary>
		/// Key is the verse, value is how many times the word occurs in that verse.
		/// </summary>
		private readonly Dictionary<VerseRef, int> verses = new Dictionary<VerseRef, int>();
		private readonly List<string> caseForms = new List<string>();
		/// <summary>
		/// Holds one entry per lowercase occurrence, so a verse appears again for each repeat.
		/// </summary>
		private readonly List<VerseRef> lowerCaseVerseRefs = new List<VerseRef>();

		/// <summary>
		/// Creates a new tracking of occurrences for the given word
		/// </summary>
		/// <param name="lowerWord">The normalized word, contains character data, no markup</param>
		public WordOccurrences(string lowerWord)
		{
			Word = lowerWord;
		}

		/// <summary>
		/// Creates a new tracking of occurrences for the given word
		/// </summary>
		/// <param name="lowerWord">The normalized word, contains character data, no markup</param>
		/// <param name="casedForm">Cased form of the word</param>
		public WordOccurrences(string lowerWord, string casedForm) : this(lowerWord)
		{
			caseForms.Add(casedForm);
		}

		/// <summary>
		/// References to all occurrences of this word in a text.
		/// The <c>Count</c> of each verse ref indicates how many times
		/// it occurs in that verse.
		/// </summary>
		public IEnumerable<VerseRef> Verses => verses.Keys;

		/// <summary>
		/// References to all occurrences of the lower case form of this word in a text.
		/// </summary>
		public IEnumerable<VerseRef> LowercaseVerses => lowerCaseVerseRefs;

		/// <summary>
		/// All words forms that were found in the text.
		/// </summary>
		public IEnumerable<string> CaseForms => caseForms;

		/// <summary>
		/// verse references and counts.
		/// </summary>
		public IEnumerable<KeyValuePair<VerseRef, int>> AllVerseCounts => verses;

		/// <summary>
		/// Normalized, lower case word form (no punctuation)
		/// </summary>
		[XmlIgnore]
		public string Word { get; }

		/// <summary>
		/// The number of times the word was found in the text.
		/// </summary>
		[XmlIgnore]
		public int Count { get; private set; }

		/// <summary>
		/// The number of times the lower case form of the word was found in the text.
		/// </summary>
		[XmlIgnore]
		public int LowercaseCount { get; private set; }

		/// <summary>
		/// Normalized, original case form for display purposes
		/// </summary>
		public string Display => caseForms.Count != 1 ? Word : caseForms[0];

		/// <summary>
		/// If all uses of the word in the given text share the same specific case,
		/// returns that case. Otherwise returns null.
		/// </summary>
		public string SpecificCase => (caseForms.Count == 1 && caseForms[0] != Word) ? caseForms[0] : null;

		/// <summary>
		/// Records an occurrence of the given trimmed word in the given verse reference.
		/// </summary>
		/// <param name="wordDatas">existing word occurrences to add to</param>
		/// <param name="lowerWord">lower case form of the word</param>
		/// <param name="word">word found in the text</param>
		/// <param name="verseRef">verse reference where the word occurred</param>
		public static void AddWordOccurrence(Dictionary<string, WordOccurrences> wordDatas, string lowerWord,
			string word, VerseRef verseRef)
		{
			WordOccurrences data;
			if (!wordDatas.TryGetValue(lowerWord, out data))
				wordDatas[lowerWord] = data = new WordOccurrences(lowerWord);
			data.AddOccurrence(verseRef, word, lowerWord);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Record an occurrence of the word at the given verse reference within the word data.
		/// </summary>
		/// <param name="verseRef">The verse reference.</param>
		/// <param name="word">The word found in the text.</param>
		/// <param name="lowerWord">Lower case form of the word.</param>
		/// ------------------------------------------------------------------------------------
		public void AddOccurrence(VerseRef verseRef, string word, string lowerWord)
		{
			Count++;
			if (verses.TryGetValue(verseRef, out var count))
				verses[verseRef] = count + 1;
			else
				verses[verseRef.Clone()] = 1;

			bool isLowercaseVariant = word == lowerWord;
			if (isLowercaseVariant)
			{
				LowercaseCount++;
				// Unlike the key in verses, this is not cloned.
				lowerCaseVerseRefs.Add(verseRef);
			}

			if (!caseForms.Contains(word))
			{
				if (isLowercaseVariant)
					caseForms.Insert(0, word);
				else
					caseForms.Add(word);
			}
		}
	}

	/// <summary>
	/// Caches word occurrences for a given <see cref="ScrText" /> to avoid redundant calculations. Tracks
	/// changes to the text in the text stores and invalidates the cache when necessary.
	/// </summary>
	public class WordOccurrencesCache
	{
		/// <summary>
		/// Keeps strong hold of only one cache at a time, so a second text can push out the first
		/// and force a recount.
		/// </summary>
		private static readonly WeakMRUCache<HexId, WordOccurrencesCache> occurrenceCache =
			new WeakMRUCache<HexId, WordOccurrencesCache>(1);

		private readonly ScrText scrText;
		private readonly object syncObject = new object();
		private Dictionary<string, WordOccurrences> occurrences;
		private Dictionary<string, List<string>> wordFormsInText;
		private List<List<string>> inconsistentWords;
		private readonly Dictionary<int, Dictionary<string, WordOccurrences>> bookOccurrences =
			new Dictionary<int, Dictionary<string, WordOccurrences>>();

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="WordOccurrencesCache" />.
		/// </summary>
		/// <param name="scrText">Scripture text to get occurrences from</param>
		/// ------------------------------------------------------------------------------------
		private WordOccurrencesCache(ScrText scrText)
		{
			this.scrText = scrText;

			// Listens for writes to any project; ChangeListener itself filters for this text.
			WriteLockManager.Default.AddPriorityChangeListener(ChangeListener, true,
				WriteScope.AllProjects(), WriteLockManager.ListenerScopeTypes.Overlaps, 999, false);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the cache for a given <see cref="ScrText"/>.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public static WordOccurrencesCache Get(ScrText scrText)
		{
			return occurrenceCache.Get(scrText.Guid, src => new WordOccurrencesCache(scrText));
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the word occurrences for the entire Scripture text.
		/// </summary>
		/// <returns>Dictionary keyed by normalized words that contains information about
		/// where the word occurs in the text. The key is the normalized form of a word.</returns>
		/// ------------------------------------------------------------------------------------
		public Dictionary<string, WordOccurrences> GetOccurrences()
		{
			lock (syncObject)
			{
				if (occurrences == null)
				{
					// The full-text pass alone collects word forms, which GetInconsistentWords
					// needs.
					var result = Find(scrText, scrText.Settings.BooksPresentSet, true);
					occurrences = result.Item1;
					wordFormsInText = result.Item2;
				}
				return occurrences;
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the word occurrences for a single book.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public Dictionary<string, WordOccurrences> GetOccurrences(int bookNum)
		{
			Dictionary<string, WordOccurrences> data;
			lock (syncObject)
			{
				if (!bookOccurrences.TryGetValue(bookNum, out data))
					bookOccurrences[bookNum] = data = Find(scrText, new BookSet(bookNum), false).Item1;
			}
			return data;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the word occurrences in a subset of the text (unless it matches full text catalog)
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public Dictionary<string, WordOccurrences> GetOccurrences(BookSet bookSet)
		{
			if (bookSet.Equals(scrText.Settings.BooksPresentSet))
				return GetOccurrences();

			// Other book sets are counted again on every call and are not cached.
			return Find(scrText, bookSet, false).Item1;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets a list of inconsistent words. A list is a word and all the other forms with
		/// which it is considered inconsistent (has a letter added or removed in the midst of
		/// an otherwise consistent string.)
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public IEnumerable<List<string>> GetInconsistentWords()
		{
			// Checked outside the lock; GetOccurrences takes the lock and fills the field itself
			// if it is still null.
			if (occurrences == null)
				GetOccurrences();

			lock (syncObject)
			{
				if (inconsistentWords == null)
				{
					// wordFormsInText is null when the project is not set to NFC, in which case no
					// words are reported as inconsistent.
					inconsistentWords = wordFormsInText?.Values.Where(list => list.Count > 1).ToList()
						?? new List<List<string>>();
				}
				return inconsistentWords;
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the inconsistent combining character sequences in the text.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public IEnumerable<string> GetInconistentLetters()
		{
			IEnumerable<List<string>> words = GetInconsistentWords();

			Dictionary<string, List<string>> letters;
			lock (syncObject)
			{
				// Room for about five letter groups per inconsistent list.
				letters = new Dictionary<string, List<string>>(5 * words.Count());

				ScrLanguage language = scrText.Language;

				foreach (string word in words.SelectMany(list => list))
				{
					foreach (string charsequence in language.CharacterSequences(word, true))
						AddValueToGroup(letters, charsequence.Normalize(NormalizationForm.FormC), charsequence);
				}
			}

			// Only a composed form reached from more than one raw sequence is reported. The query
			// runs lazily over a dictionary built under the lock.
			return letters.Where(kvp => kvp.Value.Count > 1).Select(kvp => kvp.Key);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Goes through the given Scripture text to get the dictionary of word occurrences
		/// </summary>
		/// ------------------------------------------------------------------------------------
		private static Tuple<Dictionary<string, WordOccurrences>, Dictionary<string, List<string>>> Find(
			ScrText scrText, BookSet bookSet, bool findWordForms)
		{
			var wordDatas = new Dictionary<string, WordOccurrences>(3000);
			bool forceNfc = scrText.Settings.NormalizationForm == ProjectNormalization.NFC;
			// Word forms are gathered only for NFC projects, since grouping by normalized form
			// means nothing otherwise.
			var wordForms = findWordForms && forceNfc ? new Dictionary<string, List<string>>(3000) : null;

			CharacterCategorizer charCat = scrText.Language.CharacterCategorizer;

			var isStudyBibleAdditions = scrText.Settings.IsStudyBibleAdditions;

			if (isStudyBibleAdditions)
			{
				// Used only for the trace message; the disconnected additions are counted but not
				// otherwise used.
				var globalDisconnects = scrText.StudyBibleOperations.CachedGlobalDisconnects.Count();
				Trace.TraceInformation($"{scrText.Name} has {globalDisconnects} disconnected additions");
			}

			var myProvider = isStudyBibleAdditions ?
				StudyBibleMergedUsfmProvider.Get(scrText, true) :
				null;

			string format = Localizer.Str("WordOccurrencesCache_GettingOccurrences", "Getting word counts for {0}");
			format = string.Format(format, scrText.Name);
			using (IProgressSession progress = PtxUtils.Progress.Progress.Mgr.StartTask(0, bookSet.Count, format))
			{
				foreach (int bookNum in bookSet.SelectedBookNumbers)
				{
					// Starting at verse 0 lets text before the first verse be given a reference.
					var parserState = new ScrParserState(scrText, new VerseRef(bookNum, 1, 0, scrText.Settings.Versification));

					var tokensToFilterScriptureRanges = isStudyBibleAdditions ?
						GetTokensFromAdditions(scrText, bookNum, myProvider) : scrText.Parser.GetUsfmTokens(bookNum);

					foreach (ScriptureSelection range in ScrParser.GetPublishableRanges(tokensToFilterScriptureRanges, parserState))
					{
						FindWordsInPhrase(wordDatas, wordForms, range.SelectedText, range.VerseRef, charCat, forceNfc);

						// Checked for each range so that cancelling stops a long count promptly
						// instead of waiting for the book to finish.
						PtxUtils.Progress.Progress.Mgr.EndProgressIfCancelled();
					}
					progress.Incr(1);
				}
			}
			return new Tuple<Dictionary<string, WordOccurrences>, Dictionary<string, List<string>>>(wordDatas, wordForms);
		}

		/// ------------------------------------------------------------------------------------
		private static void FindWordsInPhrase(Dictionary<string, WordOccurrences> wordDatas,
			Dictionary<string, List<string>> wordForms, string phrase, VerseRef verseRef, CharacterCategorizer cc, bool forceNfc)
		{
			foreach (var word in cc.WordAndPuncts(phrase, true, false))
			{
				var trimmed = word.Word;
				if (string.IsNullOrEmpty(trimmed))
					continue;

				if (forceNfc)
					trimmed = trimmed.Normalize(NormalizationForm.FormC);
				string lowercase = cc.ToLower(trimmed);
				// The normalized word is passed as the case form, so two encodings of one word do
				// not count as two forms.
				WordOccurrences.AddWordOccurrence(wordDatas, lowercase, trimmed, verseRef);

				if (wordForms != null)
					AddValueToGroup(wordForms, trimmed, cc.ToLower(word.Word));
			}
		}

		/// ------------------------------------------------------------------------------------
		private static void AddValueToGroup(Dictionary<string, List<string>> groups, string key, string value)
		{
			List<string> valueForms;
			if (!groups.TryGetValue(key, out valueForms))
			{
				valueForms = new List<string>();
				groups[key] = valueForms;
			}

			if (!valueForms.Contains(value))
				valueForms.Add(value);
		}

		/// ------------------------------------------------------------------------------------
		private static List<UsfmToken> GetTokensFromAdditions(ScrText scrText, int bookNum,
			StudyBibleMergedUsfmProvider provider)
		{
			// Books the project holds locally are read directly; only the other books come from
			// the merged additions text.
			if (scrText.Settings.LocalBooksPresentSet.IsSelected(bookNum))
				return scrText.Parser.GetUsfmTokens(bookNum);

			var usfmTokens = new List<UsfmToken>();
			var additionTokens = UsfmToken.Tokenize(scrText, bookNum,
				provider.GetText(new VerseRef(bookNum, 1, 0), false, true), false);
			bool insideAdd = false;
			string finalEndMarker = null;
			foreach (UsfmToken token in additionTokens)
			{
				if (token.Marker == null)
				{
					// This token is just text. If we are in some kind of add, then we
					// add this token, otherwise we skip it.
					if (insideAdd && !token.HasAttributes)
						usfmTokens.Add(token);
					continue;
				}

				bool includeToken = false;
				if (!insideAdd)
				{
					// This is where we detect that the token we are about to encounter is the
					// start of some ephemeral drilldown material.
					switch (token.Marker)
					{
						case "esb":
							finalEndMarker = "esbe";
							insideAdd = true;
							// Except for _ADDBEG_, the opening marker is kept so the parser sees
							// the same structure as in normal text.
							includeToken = true;
							break;

						case "ef":
							finalEndMarker = "ef*";
							insideAdd = true;
							includeToken = true;
							break;

						case "efe":
							finalEndMarker = "efe*";
							insideAdd = true;
							includeToken = true;
							break;

						case "ex":
							finalEndMarker = "ex*";
							insideAdd = true;
							includeToken = true;
							break;

						case "_ADDBEG_":
							finalEndMarker = "_ADDEND_";
							insideAdd = true;
							break;

						// These markers are kept outside additions so that chapter and verse
						// references stay right for the text that is kept.
						case "id": // Keep \id
						case "c": // Keep \c
						case "v": // Keep \v
							includeToken = true;
							break;
					}
				}
				// If we are at the end of inserted material, then we don't need to add the
				// start and end add markers enclosing it.
				else if (token.Marker == finalEndMarker)
				{
					insideAdd = false;
					// The _ADDBEG_ and _ADDEND_ pair is dropped; the other end markers are kept to
					// close the element that was opened.
					includeToken = finalEndMarker != "_ADDEND_";
					finalEndMarker = null;
				}
				else
				{
					includeToken = true;
				}

				if (includeToken)
					usfmTokens.Add(token);
			}

			return usfmTokens;
		}

		/// ------------------------------------------------------------------------------------
		private void ChangeListener(WriteLock writeLock, WriteScope writeScope)
		{
			// Reacts to changes in the text or to the study-note additions file; all other writes
			// are ignored.
			if (!writeScope.Overlaps(WriteScope.ProjectText(scrText, 0, 0)) &&
				!WriteScope.ProjectFile(scrText, "StudyBibleAdditions.xml").Contains(writeScope))
			{
				return;
			}

			// A text that has been removed is not cleared, since it will not be asked for again.
			if (!ScrTextCollection.IsPresent(scrText))
				return;

			// These fields are cleared under syncObject.
			lock (syncObject)
			{
				occurrences = null;
				wordFormsInText = null;
				inconsistentWords = null;
				bookOccurrences.Clear();
			}
		}
	}
}
