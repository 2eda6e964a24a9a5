using System.Collections.Generic;
using System.IO;
using System.Linq;
using PtxUtils;

namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// File merger for file types that consist of Ini files
	///
	/// Because the processing of the target keys will be different in each case we handle this
	/// by providing an override for the section processor wherein this behavior can be specified.
	/// </summary>
	public class IniFileMerger : IProjectFileMerger
	{
		/// <summary>
		/// Merge two INI files (mine and theirs), using parent if available to compare against
		/// </summary>
		public void Merge(IProjectFileMergeData mergeData)
		{
			IniLines mineFile = GetIniFile(mergeData.Mine);
			IniLines theirFile = GetIniFile(mergeData.Theirs);
			// parent may be empty (will be for first merge attempt for a Data file on a freshly
			// cleaned server) take an empty file, in that case we will just get a combined file
			// that contains a combination of any lines in Theirs and Mine.
			IniLines parentFile = GetIniFile(mergeData.Parent) ?? new IniLines();

			// Missing or empty Theirs leaves Mine untouched, and is checked before Mine so that
			// two empty files change nothing.
			if (theirFile == null)
				return;

			if (mineFile == null)
			{
				// We don't have a file yet
				mergeData.Mine.Data = mergeData.Theirs.Data;
				return;
			}
			var writer = new IniLines();

			// for each section grab the lines from each [mine, theirs, parent] and figure out a new one.
			foreach (string section in mineFile.GetSections().Union(theirFile.GetSections()))
			{
				List<KeyValuePair<string, string>> newLines = MergeIniFileSection(section, mineFile, theirFile, parentFile);

				writer.WriteSection(section, newLines);
			}

			mergeData.Mine.Text = writer.ToString();
		}

		/// <summary>
		/// Covers the detail of how to handle key conflicts, by default we just take theirs if they conflict.
		/// </summary>
		protected virtual List<KeyValuePair<string, string>> MergeIniFileSection(string section,
			IniLines myFile, IniLines theirFile, IniLines parentFile)
		{
			var mineData = myFile.ReadSection(section).ToList();
			var theirData = theirFile.ReadSection(section).ToList();
			var parentData = parentFile.ReadSection(section).ToList();

			//use MergeUtils to merge the two files
			return MergeUtils.MergeLists(mineData, theirData, parentData,
				item => item.Key,
				HandleConflict,
				null,
				true,
				MergeUtils.MergeOrderRules.BothPreservePosition, (item1, item2) => { });
		}

		/// <summary>
		/// Handles Ini entries that are in conflict. In most cases we should take theirs
		/// </summary>
		private KeyValuePair<string, string> HandleConflict(KeyValuePair<string, string> mine,
			KeyValuePair<string, string> theirs, KeyValuePair<string, string> parent)
		{
			// Theirs wins every key conflict. Subclasses can change this by overriding
			// MergeIniFileSection.
			return theirs;
		}

		/// <summary>
		/// Returns an IniLines object that reads the Ini lines taken from the text
		/// </summary>
		private IniLines GetIniFile(IProjectFileClassifier dataFile)
		{
			if (dataFile == null || string.IsNullOrEmpty(dataFile.Text))
				return null;

			return new IniLines(GetLines(dataFile.Text));
		}

		/// <summary>
		/// Turns a string into a series of lines
		/// </summary>
		/// <param name="data">string to separate into lines</param>
		/// <returns>enumerated series of lines from data</returns>
		private IEnumerable<string> GetLines(string data)
		{
			if (string.IsNullOrEmpty(data))
				yield break;
			using (var reader = new StringReader(data))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					yield return line;
			}
		}
	}
}
