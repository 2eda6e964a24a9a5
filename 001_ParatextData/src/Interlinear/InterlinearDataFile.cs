using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Paratext.Data;
using Paratext.LexicalContracts;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.Interlinear
{
	/// <summary>
	/// This class handles reading and writing of the Interlinear Data file that contains
	/// the default interlinear data for a project.
	/// </summary>
	public class InterlinearDataFile : PersistedProjectFile
	{
		private InterlinearData data;
		private string glossLanguage;
		private readonly string bookId;

		/// <summary>
		/// Returns an object for reading and writing interlinear data of the specified project/book/language.
		/// </summary>
		public static InterlinearDataFile Get(ScrText scrText, string glossLanguage, string bookId)
		{
			string relativePath = GetRelativePath(glossLanguage, bookId);
			// Instances are shared through the cache by relative path, so every caller for the
			// same language and book gets the same object.
			return FromCache(scrText, relativePath, relPath => new InterlinearDataFile(scrText, relPath, glossLanguage, bookId));
		}

		private InterlinearDataFile(ScrText scrText, string relPath, string glossLanguage, string bookId) : base(scrText, relPath)
		{
			this.glossLanguage = glossLanguage;
			this.bookId = bookId;
			Reload();
		}

		/// <summary>
		/// Returns the relative file path for the default interlinear data file of the specified project text in the specified language.
		/// </summary>
		public static string GetRelativePath(string glossLanguage, string bookId)
		{
			// Example: language "en" and book "MAT" give Interlinear_en/Interlinear_en_MAT.xml.
			return Path.Combine(string.Format("Interlinear_{0}", glossLanguage), string.Format("Interlinear_{0}_{1}.xml", glossLanguage, bookId));
		}

		/// <summary>
		/// Gets the most recent data for a single verse
		/// </summary>
		public VerseData GetVerseData(VerseRef verseRef)
		{
			// A missing verse gets a new empty entry added without taking UpdateLock, so a plain
			// read can add keys that a later save writes out.
			if (!data.Verses.TryGetValue(verseRef.ToString(), out VerseData verse))
			{
				verse = new VerseData();
				data.Verses[verseRef.ToString()] = verse;
			}
			return verse;
		}

		/// <summary>
		/// Sets the most recent data for a single verse
		/// </summary>
		public void SetVerseData(VerseRef verseRef, VerseData verseData)
		{
			using (UpdateLock(true))
			{
				data.Verses[verseRef.ToString()] = verseData;
			}
		}

		/// <summary>
		/// Gets the most recent data for the whole book
		/// </summary>
		public IEnumerable<KeyValuePair<VerseRef, VerseData>> GetAllVerseData()
		{
			foreach (var entry in data.Verses)
			{
				// Keys that do not parse as a VerseRef are skipped instead of throwing.
				if (VerseRef.TryParse(entry.Key, out VerseRef verseRef))
				{
					yield return new KeyValuePair<VerseRef, VerseData>(
						new VerseRef(entry.Key), entry.Value);
				}
			}
		}

		/// <summary>
		/// Rename the Gloss language for the data file if it exists
		/// </summary>
		public void RenameGlossLanguage(string oldName, string newName)
		{
			if (data.GlossLanguage == oldName)
			{
				using (UpdateLock(true))
				{
					// Both the stored data and the field are renamed, so a later reload of an
					// empty file still builds data with the new name.
					data.GlossLanguage = glossLanguage = newName;
				}
				Save();
			}
		}

		/// <summary>
		/// Corrects Gloss IDs in the data file based on a specified map.
		/// </summary>
		public void FixGlossIds(Dictionary<string, string> idReplacementMap)
		{
			// SenseId is changed in place without UpdateLock or Save, so the caller must lock and
			// save, for example through DoActionDuringWriteLockThenSave.
			foreach (var mapping in data.Verses.Values.SelectMany(verseData =>
				         verseData.Clusters.SelectMany(cluster => cluster.Lexemes)))
			{
				if (!string.IsNullOrEmpty(mapping.SenseId) &&
				    idReplacementMap.TryGetValue(mapping.LexemeId + mapping.SenseId, out string glossId))
				{
					mapping.SenseId = glossId;
				}
			}
		}

		/// <summary>
		/// Runs the specified action while holding the write lock, then saves
		/// </summary>
		public void DoActionDuringWriteLockThenSave(Action doAction)
		{
			using (UpdateLock(true))
			{
				doAction();
			}
			Save();
		}

		/// <summary>
		/// Implementation of the abstract method to read data from disk.
		/// </summary>
		protected override void ReadFromDisk()
		{
			// A missing or unreadable file gives empty data stamped with this file's book and
			// language.
			data = ReadFile<InterlinearData>() ?? new InterlinearData { BookId = bookId, GlossLanguage = glossLanguage }; ;
		}

		/// <summary>
		/// Write the stored text data to disk.
		/// </summary>
		protected override void WriteToDisk()
		{
			SaveFile(data);
		}

		/// <summary>
		/// Merge this default interlinear data with the mergeFile data.
		/// </summary>
		public void MergeWith(InterlinearDataFile mergeFile, LexiconV2 fixedLexicon)
		{
			using (UpdateLock(true))
			{
				foreach (var entry in mergeFile.data.Verses)
				{
					VerseData thisVerseData;
					if (data.Verses.TryGetValue(entry.Key, out thisVerseData))
					{
						MergeVerseData(thisVerseData, entry.Value, fixedLexicon);
						// The hash is cleared after a merge, so the verse no longer counts as
						// approved against the old text.
						thisVerseData.Hash = null;
					}
					else
					{
						data.Verses[entry.Key] = entry.Value;
						// The merged verse object is stored by reference rather than cloned, so
						// clearing its hash also changes mergeFile's data.
						entry.Value.Hash = null;
					}
				}
			}
		}

		private static void MergeVerseData(VerseData thisVerseData, VerseData mergeVerseData, LexiconV2 fixedLexicon)
		{
			// A merge cluster whose gloss is empty never replaces existing data, so an unglossed
			// merge cannot erase glosses already here.
			foreach (ClusterData mergeCluster in mergeVerseData.Clusters)
			{
				if (ClusterContainsEmptyGloss(mergeCluster, fixedLexicon))
				{
					// Don't overwrite "any" or "remove of detail" data with an empty gloss
					continue;
				}

				ClusterData cd = thisVerseData.Clusters.FirstOrDefault(c => c.TextRange.Equals(mergeCluster.TextRange));
				// Here a merge cluster replaces only a missing cluster or one whose gloss is
				// empty; otherwise it updates the cluster with the same range.
				if (cd == null || ClusterContainsEmptyGloss(cd, fixedLexicon))
				{
					// Remove overlapping clusters and insert the merge cluster in the right place if not already added
					thisVerseData.Clusters.RemoveAll(c => c.TextRange.Overlaps(mergeCluster.TextRange));
					// The order by TextRange.Index is kept: the cluster goes before the first one
					// that starts after it, or at the end.
					int insertIndex = thisVerseData.Clusters.FindIndex(c => c.TextRange.Index > mergeCluster.TextRange.Index);
					thisVerseData.Clusters.Insert(insertIndex >= 0 ? insertIndex : thisVerseData.Clusters.Count,
						mergeCluster);
				}
				else
				{
					cd.TextRange = mergeCluster.TextRange;
					cd.Lexemes = mergeCluster.Lexemes;
				}
			}
			// Punctuation is replaced only when the merge side has some, so an empty list never
			// erases existing punctuation.
			if (mergeVerseData.Punctuations.Count > 0)
				thisVerseData.Punctuations = mergeVerseData.Punctuations;
		}

		private static bool ClusterContainsEmptyGloss(ClusterData cluster, LexiconV2 fixedLexicon)
		{
			foreach (LexemeData lexemeData in cluster.Lexemes)
			{
				// Lexemes not found in the fixed lexicon never count as empty, since only lexemes
				// present there are checked.
				Lexeme lex = fixedLexicon[lexemeData.LexemeId];
				if (lex != null)
				{
					LexiconSense s = lex.Senses.FirstOrDefault(sense => sense.Id == lexemeData.SenseId);
					LanguageText gloss = s?.Glosses.FirstOrDefault();
					// Only the first gloss of the chosen sense is checked; a missing sense counts
					// as an empty gloss.
					if (gloss == null || string.IsNullOrEmpty(gloss.Text))
						return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Serialized data structure for modified text
	/// </summary>
	public class InterlinearData
	{
		/// <summary>The gloss language.</summary>
		[XmlAttribute]
		public string GlossLanguage;

		/// <summary>
		/// Gets or sets the book id.
		/// </summary>
		[XmlAttribute]
		public string BookId;

		/// <summary>
		/// Gets or sets the verses.
		/// </summary>
		public SerializableDictionary<string, VerseData> Verses = new SerializableDictionary<string,VerseData>();

		/// <summary>
		/// Default constructor
		/// </summary>
		public InterlinearData() { }
	}
}
