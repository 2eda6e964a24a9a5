using System.Collections.Generic;
using System.IO;
using PtxUtils;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// The merge keys of plug-in data files, read from PluginDataMergeKeys.xml in the settings directory.
	/// </summary>
	public sealed class PluginDataMergeKeysFile
	{
		/// <summary>
		/// The folder of plug-in data in a project, with the separator after it; paths of plug-in data files
		/// relative to the project start with it.
		/// </summary>
		public static readonly string projectPluginDataFolderWithSeparator = "pluginData" + Path.DirectorySeparatorChar;

		private const string fileName = "PluginDataMergeKeys.xml";

		private readonly PluginDataMergeKeys keys;

		private PluginDataMergeKeysFile(PluginDataMergeKeys keys)
		{
			this.keys = keys;
		}

		/// <summary>
		/// Reads the merge keys; a missing or unreadable file gives no keys.
		/// </summary>
		public static PluginDataMergeKeysFile Get()
		{
			string path = Path.Combine(ScrTextCollection.SettingsDirectory, fileName);
			return new PluginDataMergeKeysFile(Memento.GetXml<PluginDataMergeKeys>(path) ?? new PluginDataMergeKeys());
		}

		/// <summary>
		/// The merge information of a plug-in data file (path relative to the project's plug-in data folder),
		/// or null if none is given.
		/// </summary>
		public PluginDataFileMergeInfo GetDataFileMergeInfo(string path)
		{
			return keys.DataFiles.TryGetValue(path, out PluginDataFileMergeInfo info) ? info : null;
		}
	}
}
