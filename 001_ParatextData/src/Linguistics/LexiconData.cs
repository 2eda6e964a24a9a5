/*
 * Stores a project's lexicon as one serializable object: a dictionary of entries keyed by
 * LexemeKey, plus word-level analyses that map a word to an ordered list of lexeme keys. Lexemes
 * handed out are lightweight XmlLexeme handles built on demand from a key and a delegate that
 * returns AuthoritativeLexiconData, so every read and write goes through whichever instance is
 * authoritative when the call runs. AddLexeme, RemoveLexeme and the sense and gloss edits in
 * XmlLexeme take LexiconUpdateLock(true) first, so that delegate must be assigned before any of
 * them is called. The LexemeAdded, LexiconSenseAdded and LexiconGlossAdded events are raised
 * through the internal On... methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.Data;
using Paratext.LexicalContracts;
using PtxUtils;

namespace Paratext.Data.Linguistics
{
	/// ----------------------------------------------------------------------------
	/// <summary>
	/// Contains the lexicon definitions for a Paratext project.
	/// </summary>
	/// ----------------------------------------------------------------------------
	[System.Xml.Serialization.XmlRoot("Lexicon")]
	public class LexiconData : LexiconV2, WordAnalyses
	{
		[System.Xml.Serialization.XmlIgnore]
		public ScrText ScrText;

		public string Language;
		private SerializableDictionary<LexemeKey, XmlLexiconEntry> entries = new SerializableDictionary<LexemeKey, XmlLexiconEntry>();

		/// <summary>
		/// Font for this lexicon project
		/// </summary>
		public string FontName = "Arial";

		/// <summary>
		/// Font size for this lexicon project
		/// </summary>
		public int FontSize = 10;

		/// <summary>
		/// Word-level analyses
		/// </summary>
		public SerializableDictionary<string, ArrayOfLexeme> Analyses = new SerializableDictionary<string, ArrayOfLexeme>();

		/// <summary>
		/// Authoritative lexicon instance for lazily updated lexicons
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public LexiconData AuthoritativeLexiconData;

		/// <summary>
		/// Locking function for updates for lazily updated lexicons
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Func<bool, PersistedFileLock> LexiconUpdateLock;

		/// <summary>
		/// Used to generate pseudo-random enough sense ids
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public Random Random = new Random();

		/// ------------------------------------------------------------------------------------
		public LexiconData()
		{
			// By default an instance is its own authority, so the GetAuthoritativeLexiconData
			// delegate resolves to this lexicon unless the field is reassigned.
			AuthoritativeLexiconData = this;
		}

		/// ------------------------------------------------------------------------------------
		private LexiconData GetAuthoritativeLexiconData()
		{
			// The field is read on every call, not captured, so entries and lexemes created
			// earlier follow a later reassignment of AuthoritativeLexiconData.
			return AuthoritativeLexiconData;
		}

		public SerializableDictionary<LexemeKey, XmlLexiconEntry> Entries
		{
			get { return entries; }
			// Assigning a dictionary rebuilds the XmlIgnore'd back-links (entry key, lexicon
			// delegate, each sense's entry) that serialized data does not carry; without them
			// SenseNumber and AddGloss on a sense would fail.
			set
			{
				foreach (var kvp in value)
				{
					kvp.Value.Key = kvp.Key;
					// A delegate is stored rather than this instance, so the entry keeps resolving
					// to the current authoritative lexicon.
					kvp.Value.Lexicon = GetAuthoritativeLexiconData;
					foreach (var sense in kvp.Value.Senses)
						sense.LexiconEntry = kvp.Value;
				}
				entries = value;
			}
		}

		/// ------------------------------------------------------------------------------------
		public bool RequiresLanguageId => false;

		/// ------------------------------------------------------------------------------------
		public bool EncodesKeyInId => true;

		/// ------------------------------------------------------------------------------------
		public IEnumerable<Lexeme> Lexemes => Entries.Keys.Select(key => new XmlLexeme(GetAuthoritativeLexiconData, key));

		/// ------------------------------------------------------------------------------------
		public Lexeme this[string id]
		{
			get
			{
				// Parses ids such as "Stem:walk:2" (type Stem, form "walk", homograph 2) or
				// "Word:house" (homograph 1); a malformed id or an unknown type name throws, and a
				// well-formed id with no entry returns null.
				LexemeKey key = new LexemeKey(ScrText, id);
				return Entries.ContainsKey(key) ? new XmlLexeme(GetAuthoritativeLexiconData, key) : null;
			}
		}

		/// ------------------------------------------------------------------------------------
		public IEnumerable<Lexeme> FindAllHomographs(LexemeType type, string lexicalForm)
		{
			// Every homograph of the type and form, in homograph order.
			foreach (LexemeKey key in Entries.Keys.Where(k => k.Type == type && k.LexicalForm == lexicalForm).OrderBy(k => k.Homograph))
				yield return new XmlLexeme(GetAuthoritativeLexiconData, key);
		}

		/// ------------------------------------------------------------------------------------
		public Lexeme FindLexemeForAnalysis(WordAnalysis analysis)
		{
			return null;
		}

		/// ------------------------------------------------------------------------------------
		public Lexeme FindOrCreateLexeme(LexemeType type, string lexicalForm)
		{
			// Always gives homograph 1 and does not add anything to Entries; the entry comes into
			// being only through AddLexeme or XmlLexeme.AddSense.
			return new XmlLexeme(GetAuthoritativeLexiconData, new LexemeKey(ScrText, type, lexicalForm));
		}

		/// ------------------------------------------------------------------------------------
		public Lexeme CreateLexeme(LexemeType type, string lexicalForm)
		{
			// Picks the first unused homograph number: with "Stem:walk" and "Stem:walk:2" present
			// the result is homograph 3, and with 1 and 3 present it is 2; nothing is stored yet.
			int homograph = 1;
			while (Entries.ContainsKey(new LexemeKey(ScrText, type, lexicalForm, homograph)))
				homograph++;
			return new XmlLexeme(GetAuthoritativeLexiconData, new LexemeKey(ScrText, type, lexicalForm, homograph));
		}

		/// ------------------------------------------------------------------------------------
		public void AddLexeme(Lexeme lexeme)
		{
			// The lock is held only for the dictionary change and released when the using block
			// ends.
			using (LexiconUpdateLock(true))
			{
				var xmlLexeme = lexeme as XmlLexeme;
				// A lexeme from another implementation gets a key rebuilt from its type, form and
				// homograph number.
				LexemeKey key = xmlLexeme != null ? xmlLexeme.Key : new LexemeKey(null, lexeme.Type, lexeme.LexicalForm, lexeme.HomographNumber);
				// A duplicate key throws before anything is changed, so an existing entry and its
				// senses are never overwritten.
				if (Entries.ContainsKey(key))
					throw new ArgumentException($"Lexeme already present: {lexeme}");
				Entries[key] = new XmlLexiconEntry
				{
					Key = key,
					Lexicon = GetAuthoritativeLexiconData
				};
			}
			// The event is raised after the lock has been released.
			OnLexemeAdded(lexeme);
		}

		/// ------------------------------------------------------------------------------------
		public void RemoveLexeme(Lexeme lexeme)
		{
			using (LexiconUpdateLock(true))
			{
				// Only XmlLexeme handles are accepted because of the cast; word analyses that list
				// this key are left unchanged.
				Entries.Remove(((XmlLexeme)lexeme).Key);
			}
		}

		/// ------------------------------------------------------------------------------------
		public WordAnalysis CreateWordAnalysis(string word, IEnumerable<Lexeme> lexemes)
		{
			// The analysis is only built here; it is stored only by AddWordAnalysis.
			return new SimpleWordAnalysis(word, lexemes);
		}

		/// ------------------------------------------------------------------------------------
		public IEnumerable<WordAnalysis> GetWordAnalyses(string word)
		{
			// The lookup word is normalized first, through the project's rules when a ScrText is
			// set, otherwise by the string's default normalization.
			word = ScrText != null ? ScrText.Normalize(word, true) : word.Normalize();

			// At most one analysis is kept per word, so this yields zero or one result.
			if (Analyses.TryGetValue(word, out ArrayOfLexeme lexemeIds))
				yield return new SimpleWordAnalysis(word, lexemeIds.Lexemes
					.Select(lk => new XmlLexeme(GetAuthoritativeLexiconData, lk)).ToArray());
		}

		/// ------------------------------------------------------------------------------------
		public void AddWordAnalysis(WordAnalysis lexemes)
		{
			// Replaces any earlier analysis for the same word; every lexeme must be an XmlLexeme
			// or the cast throws.
			Analyses[lexemes.Word] = new ArrayOfLexeme(lexemes.Cast<XmlLexeme>().Select(xl => xl.Key));
		}

		/// ------------------------------------------------------------------------------------
		public void RemoveWordAnalysis(WordAnalysis lexemes)
		{
			// Removes the stored analysis only when its keys match the given lexemes exactly and
			// in the same order.
			if (Analyses.TryGetValue(lexemes.Word, out ArrayOfLexeme lexemeIds) &&
				lexemeIds.Lexemes.SequenceEqual(lexemes.Cast<XmlLexeme>().Select(xl => xl.Key)))
			{
				Analyses.Remove(lexemes.Word);
			}
		}

		/// ------------------------------------------------------------------------------------
		public IEnumerable<WordAnalysis> WordAnalyses => Analyses.Select(kvp => new SimpleWordAnalysis(kvp.Key,
			kvp.Value.Lexemes.Select(lk => new XmlLexeme(GetAuthoritativeLexiconData, lk)).ToArray()));

		/// ------------------------------------------------------------------------------------
		public void Save()
		{
		}

		/// ------------------------------------------------------------------------------------
		public event LexemeAddedEventHandler LexemeAdded;
		/// <summary>
		/// Raised by XmlLexeme.AddSense through OnLexiconSenseAdded.
		/// </summary>
		public event LexiconSenseAddedEventHandler LexiconSenseAdded;
		/// <summary>
		/// Raised by XmlLexiconSense.AddGloss through OnLexiconGlossAdded.
		/// </summary>
		public event LexiconGlossAddedEventHandler LexiconGlossAdded;

		public Lexeme FindClosestMatchingLexeme(string wordForm)
		{
			// A stem entry whose form equals the word exactly wins; otherwise the first stem
			// inside the word's stored analysis is returned, or null if there is none.
			LexemeKey stemKey = Entries.Keys.FirstOrDefault(k => k.Type == LexemeType.Stem && k.LexicalForm == wordForm);
			if (stemKey != null)
				return new XmlLexeme(GetAuthoritativeLexiconData, stemKey);

			// Otherwise, return the first stem found in the word analyses.
			return GetWordAnalyses(wordForm).SelectMany(l => (IEnumerable<Lexeme>)l)
				.FirstOrDefault(l => l.Type == LexemeType.Stem);
		}

		public IEnumerable<Lexeme> FindMatchingLexemes(string wordForm)
		{
			// Analysis lexemes come first; Union drops stem entries already listed, since
			// XmlLexeme equality compares keys only.
			return GetWordAnalyses(wordForm).SelectMany(lexemes => lexemes)
				.Union(Entries.Keys.Where(k => k.Type == LexemeType.Stem && k.LexicalForm == wordForm)
					.Select(k => new XmlLexeme(GetAuthoritativeLexiconData, k)));
		}

		/// ------------------------------------------------------------------------------------
		public bool CanOpenInLexicon => false;

		/// ------------------------------------------------------------------------------------
		public void OpenInLexicon(Lexeme lexeme)
		{
		}

		/// ------------------------------------------------------------------------------------
		public IEnumerable<string> ValidLanguages => ScrTextCollection.ScrTextsWithUniqueLanguages(false)
			.Select(scrText => scrText.Language.Id);

		/// ------------------------------------------------------------------------------------
		internal void OnLexemeAdded(Lexeme lexeme)
		{
			// Null-conditional invoke, so raising with no subscribers does nothing.
			LexemeAdded?.Invoke(this, new SimpleLexemeAddedEventArgs(lexeme));
		}

		/// ------------------------------------------------------------------------------------
		internal void OnLexiconSenseAdded(Lexeme lexeme, LexiconSense lexiconSense)
		{
			LexiconSenseAdded?.Invoke(this, new SimpleLexiconSenseAddedEventArgs(lexeme, lexiconSense));
		}

		/// ------------------------------------------------------------------------------------
		internal void OnLexiconGlossAdded(Lexeme lexeme, LexiconSense lexiconSense, LanguageText lexiconGloss)
		{
			LexiconGlossAdded?.Invoke(this, new SimpleLexiconGlossAddedEventArgs(lexeme, lexiconSense, lexiconGloss));
		}
	}
}
