/*
 * Holds the entries, senses and glosses stored in LexiconData, and the XmlLexeme handle that
 * lexicon code hands out for a key. An XmlLexeme carries no sense data of its own; each access
 * looks its key up in the lexicon returned by its delegate, so two handles with the same key see
 * the same entry. Adding or removing senses and glosses takes the lexicon's
 * LexiconUpdateLock(true) around the change and then notifies the lexicon, which raises its
 * events. Senses reach their lexicon back through LexiconEntry and that entry's Lexicon delegate,
 * so both links must be set before AddGloss or RemoveGloss is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Represents an entry in a lexicon
	/// </summary>
	[System.Xml.Serialization.XmlRoot("Entry")]
	public class XmlLexiconEntry
	{
		/// <summary>
		/// Reference back to the key for this entry
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public LexemeKey Key { get; set; }

		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore]
		public Func<LexiconData> Lexicon { get; set; }

		/// <summary>
		/// List of senses for this entry
		/// </summary>
		[System.Xml.Serialization.XmlElement("Sense")]
		public List<XmlLexiconSense> Senses = new List<XmlLexiconSense>();
	}

	/// <summary>
	/// Represents an entry in a lexicon
	/// </summary>
	public class XmlLexeme : Lexeme
	{
		/// <summary>
		/// Called on every access rather than stored as an instance, so the handle follows the
		/// lexicon's current authoritative instance.
		/// </summary>
		private readonly Func<LexiconData> lexiconData;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="lexiconData"></param>
		/// <param name="key">Key of the entry</param>
		/// ------------------------------------------------------------------------------------
		public XmlLexeme(Func<LexiconData> lexiconData, LexemeKey key)
		{
			this.lexiconData = lexiconData;
			Key = key;
		}

		/// <summary>
		/// Key of this lexeme
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public LexemeKey Key { get; set; }

		/// ------------------------------------------------------------------------------------
		public string Id => Key.Id;

		/// ------------------------------------------------------------------------------------
		public LexemeType Type => Key.Type;

		/// ------------------------------------------------------------------------------------
		public string LexicalForm => Key.LexicalForm;

		/// ------------------------------------------------------------------------------------
		public string DisplayString
		{
			get
			{
				// Affixes get hyphen or angle-bracket marks: suffix "s" shows as "-s", prefix "un"
				// as "un-", infix "um" as "<um>"; an empty affix form shows as "".
				switch (Type)
				{
					case LexemeType.Phrase:
					case LexemeType.Word:
					case LexemeType.Lemma:
					case LexemeType.Stem:
						return LexicalForm;
					case LexemeType.Suffix:
						return LexicalForm.Length > 0 ? "-" + LexicalForm : "";
					case LexemeType.Prefix:
						return LexicalForm.Length > 0 ? LexicalForm + "-" : "";
					case LexemeType.Infix:
						return LexicalForm.Length > 0 ? "<" + LexicalForm + ">" : "";
					default:
						// Remaining types fall back to the full id, such as "Type:form".
						return Id;
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		public string CitationForm => null;

		/// ------------------------------------------------------------------------------------
		public int HomographNumber
		{
			get
			{
				// A lone homograph reports 0: with only "Stem:walk" the result is 0, while once
				// "Stem:walk:2" exists the first one reports 1; only homograph 2 is checked.
				if (Key.Homograph == 1 && !lexiconData().Entries.ContainsKey(
						new LexemeKey(lexiconData().ScrText, Type, LexicalForm, 2)))
				{
					return 0;
				}
				return Key.Homograph;
			}
		}

		/// <summary>
		/// List of senses for this entry
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public IEnumerable<LexiconSense> Senses
		{
			get
			{
				XmlLexiconEntry entry;
				// Returns a copy of the sense list, or an empty array when the key has no entry
				// yet.
				return !lexiconData().Entries.TryGetValue(Key, out entry) ? Array.Empty<LexiconSense>() : entry.Senses.Cast<LexiconSense>().ToList();
			}
		}

		/// ------------------------------------------------------------------------------------
		public LexiconSense AddSense()
		{
			XmlLexiconSense sense;
			using (lexiconData().LexiconUpdateLock(true))
			{
				XmlLexiconEntry entry;
				// Adding a sense to a lexeme not yet in the lexicon creates its entry and raises
				// LexemeAdded while the lock is still held.
				if (!lexiconData().Entries.TryGetValue(Key, out entry))
				{
					entry = new XmlLexiconEntry { Key = Key, Lexicon = lexiconData };
					lexiconData().Entries[Key] = entry;
					lexiconData().OnLexemeAdded(this);
				}

				var randomBytes = new byte[8];
				lexiconData().Random.NextBytes(randomBytes);

				sense = new XmlLexiconSense
				{
					Id = Convert.ToBase64String(randomBytes).Substring(0, 8),
					Glosses = new List<XmlLexiconGloss>(),
					LexiconEntry = entry
				};
				entry.Senses.Add(sense);
			}
			// The sense event is raised after the lock is released.
			lexiconData().OnLexiconSenseAdded(this, sense);
			return sense;
		}

		/// ------------------------------------------------------------------------------------
		public void RemoveSense(LexiconSense sense)
		{
			using (lexiconData().LexiconUpdateLock(true))
			{
				XmlLexiconEntry entry;
				// Throws when the lexeme has no entry; a sense not in the list is ignored by
				// List.Remove.
				if (!lexiconData().Entries.TryGetValue(Key, out entry))
					throw new ArgumentException("Lexeme not in lexicon");
				entry.Senses.Remove((XmlLexiconSense) sense);
			}
		}

		/// ------------------------------------------------------------------------------------
		public IEnumerable<LexicalRelation> LexicalRelations => Enumerable.Empty<LexicalRelation>();

		/// <summary>
		/// Normal, unstressed forms of the lexeme
		/// This is important for finding equivalences between, for example, a stressed
		/// morpheme and its normal, unstressed form (with different affixes attached).
		/// </summary>
		public IEnumerable<string> AlternateForms => Enumerable.Empty<string>();

		/// ------------------------------------------------------------------------------------
		public override bool Equals(object obj)
		{
			// Equality ignores which lexicon the handle points to; only keys are compared.
			return obj is XmlLexeme && ((XmlLexeme)obj).Key.Equals(Key);
		}

		/// ------------------------------------------------------------------------------------
		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		/// ------------------------------------------------------------------------------------
		public override string ToString()
		{
			return DisplayString;
		}
	}

	/// <summary>
	/// Represents word-specific meaning for a lexeme entry
	/// </summary>
	[System.Xml.Serialization.XmlRoot("Sense")]
	public class XmlLexiconSense : LexiconSense
	{
		/// <summary>
		/// Glosses for this sense
		/// </summary>
		[System.Xml.Serialization.XmlElement("Gloss")]
		public List<XmlLexiconGloss> Glosses;

		/// <summary>
		/// ID identifying this sense.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string Id { get; set; }

		/// <summary>
		/// Reference back to the containing lexicon entry
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public XmlLexiconEntry LexiconEntry { get; set; }

		/// <summary>
		/// Lexicon sense number
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public string SenseNumber => (LexiconEntry.Senses.IndexOf(this) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);

		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore]
		public string Category => null;

		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore]
		public IEnumerable<LanguageText> Definitions => Enumerable.Empty<LanguageText>();

		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore]
		IEnumerable<LanguageText> LexiconSense.Glosses => Glosses;

		/// ------------------------------------------------------------------------------------
		public LanguageText AddGloss(string language, string text)
		{
			// Uses the entry's Lexicon delegate, so LexiconEntry must already be linked by the
			// Entries setter or AddSense.
			using (LexiconEntry.Lexicon().LexiconUpdateLock(true))
			{
				XmlLexiconGloss gloss = new XmlLexiconGloss
				{
					Language = language, Text = text
				};
				// Appends without checking for an existing gloss in the same language, so two
				// glosses for one language can coexist.
				Glosses.Add(gloss);
				// The gloss event is raised inside the lock, with a fresh handle built from the
				// entry's key.
				LexiconEntry.Lexicon().OnLexiconGlossAdded(new XmlLexeme(LexiconEntry.Lexicon, LexiconEntry.Key), this, gloss);
				return gloss;
			}
		}

		/// ------------------------------------------------------------------------------------
		public void RemoveGloss(string language)
		{
			using (LexiconEntry.Lexicon().LexiconUpdateLock(true))
			{
				if (Glosses == null)
					return;
				// Language matching ignores case, and glosses with no language are removed on
				// every call regardless of the language given.
				Glosses.RemoveAll(g => g.Language == null || g.Language.Equals(language, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// ------------------------------------------------------------------------------------
		[System.Xml.Serialization.XmlIgnore]
		public IEnumerable<LexiconSemanticDomain> SemanticDomains => Enumerable.Empty<LexiconSemanticDomain>();
	}

	/// <summary>
	/// Represents a language-specific gloss
	/// </summary>
	[System.Xml.Serialization.XmlRoot("Gloss")]
	public class XmlLexiconGloss : LanguageText
	{
		/// <summary>
		/// Kept nullable so Text can report "" for a gloss whose text was never set.
		/// </summary>
		private string text;

		/// <summary>
		/// ID telling what language this gloss is for.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute]
		public string Language { get; set; }

		/// <summary>
		/// The gloss text in the language that is identified by Language.
		/// </summary>
		[System.Xml.Serialization.XmlText]
		public string Text { get => text ?? ""; set => text = value; }
	}
}
