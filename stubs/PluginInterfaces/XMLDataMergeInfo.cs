// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// How a plug-in's XML data is merged: the lists to merge and the keys of their items.
	/// </summary>
	public sealed class XMLDataMergeInfo
	{
		/// <summary>Creates the merge information.</summary>
		public XMLDataMergeInfo(bool requiresStrictMergeOrder, params XMLDataMergeLevel[] mergeLevels)
		{
			RequiresStrictMergeOrder = requiresStrictMergeOrder;
			MergeLevels = mergeLevels;
		}

		/// <summary>The lists to merge.</summary>
		public IReadOnlyList<XMLDataMergeLevel> MergeLevels { get; }

		/// <summary>Whether the order of merged elements must be kept strictly.</summary>
		public bool RequiresStrictMergeOrder { get; }
	}
}
