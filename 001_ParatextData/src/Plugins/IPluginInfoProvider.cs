using System.Collections.Generic;
using Paratext.Data.Repository.Mergers;
using Paratext.PluginInterfaces;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// What the host application knows of its plug-ins: where they are, who they are and where
	/// their data is kept. The application finds and loads the plug-ins.
	/// </summary>
	public interface IPluginInfoProvider
	{
		/// <summary>The folders the plug-ins are loaded from.</summary>
		IEnumerable<string> FoldersWithPlugins { get; }

		/// <summary>The path of the file holding a plug-in's data of the given identifier; when
		/// <paramref name="forWrite"/>, its folder exists.</summary>
		string GetPluginDataFilePath(IPluginObject obj, string dataIdentifier, bool forWrite);

		/// <summary>A key that tells the plug-in apart from all others (used in log lines and as
		/// the requester of its locks).</summary>
		string GetPluginUniquePathKey(IPluginObject obj);

		/// <summary>The plug-in loaded from the assembly at the path; null if none.</summary>
		IPluginObject GetPluginObjectFromAssembly(string assemblyPath);

		/// <summary>The merger a plug-in supplies for its data file at the path (relative to the
		/// project); null if it supplies none.</summary>
		IProjectFileMerger GetMerger(string relativeFilePath);
	}
}
