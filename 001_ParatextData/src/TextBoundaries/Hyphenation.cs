/*
 * Loads a project's hyphenated word list from hyphenatedWords.txt through the project file cache
 * and exposes its parsed settings and entries. A missing file yields the defaults of
 * HyphenationData, and saving writes the file with a backup.
 */
using System;
using System.Collections.Generic;

namespace Paratext.Data.TextBoundaries
{
	public class Hyphenation : PersistedProjectFile
	{
		public const string fileName = "hyphenatedWords.txt";

		private HyphenationData data;

		public static Hyphenation Get(ScrText scrText)
		{
			return FromCache<Hyphenation>(scrText, fileName, relPath => new Hyphenation(scrText, relPath));
		}

		private Hyphenation(ScrText scrText, string relPath) : base(scrText, relPath)
		{
			Reload();
		}

		public Dictionary<string, HyphenationDataEntry> Entries
		{
			get { return data.Entries; }
			set { data.Entries = value; }
		}

		public bool HadRedundancy
		{
			get { return data.HadRedundancy; }
		}

		public bool HadUppperCase
		{
			get { return data.HadUppperCase; }
		}

		protected override void ReadFromDisk()
		{
			if (scrText.FileManager.Exists(relFilePath))
			{
				data = HyphenationData.Read(scrText.FileManager.ReadAllText(relFilePath));
				return;
			}

			data = new HyphenationData();
		}

		protected override void WriteToDisk()
		{
			scrText.FileManager.WriteFileCreatingBackup(relFilePath,
				newPath => scrText.FileManager.WriteAllText(newPath, HyphenationData.Write(data)), null);
		}

		public char SoftHyphenOut
		{
			// Only the first character of the output soft hyphen is returned.
			get { return data.SoftHyphenOut[0]; }
		}

		public List<string> HyphenatedMarkers
		{
			// Builds a new list on each call from the space-separated marker string.
			get { return new List<string>(data.HyphenatedMarkers.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); }
		}
	}
}
