// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Merges versions of a plug-in's data file.
	/// </summary>
	public interface IDataFileMerger
	{
		/// <summary>Three-way merge of whole documents; returns the merged document.</summary>
		string Merge(string theirs, string mine, string parent);
	}
}
