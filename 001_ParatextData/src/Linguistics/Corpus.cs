using System;
using System.Collections.Generic;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// The verses of a project's text, in order, with what is needed to know which project and
	/// when. Verses are added, then the corpus is sealed, which makes them searchable by reference.
	/// </summary>
	public class Corpus
	{
		private readonly List<Verse> verses = new List<Verse>();
		private readonly Dictionary<string, int> verseIndex = new Dictionary<string, int>();

		/// <summary>
		/// Creates an empty corpus.
		/// </summary>
		public Corpus(HexId id, string name, string localizedLanguage, string fontName, float fontSize, DateTime lastModified)
		{
			Id = id;
			Name = name;
			LocalizedLanguage = localizedLanguage;
			FontName = fontName;
			FontSize = fontSize;
			LastModified = lastModified;
		}

		/// <summary>
		/// Id of the project the text comes from.
		/// </summary>
		public HexId Id { get; }

		/// <summary>
		/// Name of the project.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Name of the language of the text.
		/// </summary>
		public string LocalizedLanguage { get; }

		/// <summary>
		/// Font of the text.
		/// </summary>
		public string FontName { get; }

		/// <summary>
		/// Font size of the text.
		/// </summary>
		public float FontSize { get; }

		/// <summary>
		/// When the corpus was made from the text.
		/// </summary>
		public DateTime LastModified { get; }

		/// <summary>
		/// The verses, in the order they were added; a verse's position is its sequence id.
		/// </summary>
		public IReadOnlyList<Verse> Verses => verses;

		/// <summary>
		/// Adds a verse at the end.
		/// </summary>
		public void AddVerse(string verseRef, string text, StringRange[] wordRanges)
		{
			verses.Add(new Verse(verses.Count, verseRef, text, wordRanges));
		}

		/// <summary>
		/// Ends the adding of verses and indexes them by reference; where a reference occurs twice,
		/// the first verse is found.
		/// </summary>
		public void Seal()
		{
			verseIndex.Clear();
			foreach (Verse verse in verses)
				verseIndex.TryAdd(verse.VerseRef, verse.SeqId);
		}

		/// <summary>
		/// A new sealed corpus of the same project holding the verses that pass the test.
		/// </summary>
		public Corpus FilterVerses(Func<Verse, bool> test)
		{
			var result = new Corpus(Id, Name, LocalizedLanguage, FontName, FontSize, LastModified);
			foreach (Verse verse in verses)
			{
				if (test(verse))
					result.AddVerse(verse.VerseRef, verse.Text, verse.WordRanges);
			}
			result.Seal();
			return result;
		}

		/// <summary>
		/// The sequence id of the verse with this reference (its text form, such as "GEN 1:1");
		/// -1 when the corpus has no such verse.
		/// </summary>
		public int LookupVerseSeqId(object verseRef)
		{
			return verseIndex.TryGetValue(verseRef.ToString(), out int seqId) ? seqId : -1;
		}

		/// <summary>
		/// The verse with this reference (its text form, such as "GEN 1:1"); null when the corpus
		/// has no such verse.
		/// </summary>
		public Verse LookupVerse(object verseRef)
		{
			int seqId = LookupVerseSeqId(verseRef);
			return seqId < 0 ? null : verses[seqId];
		}
	}
}
