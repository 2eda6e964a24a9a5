using System.Collections.Generic;

namespace Paratext.Data.Plugins
{
	/// <summary>
	/// How one plug-in data file is merged: its merge levels and whether element order is kept strictly.
	/// </summary>
	public interface IPluginDataFileMergeInfo
	{
		/// <summary>The levels (lists) to merge, each with its root and key.</summary>
		IList<IMergeLevel> MergeLevels { get; }

		/// <summary>Whether the file requires strict merge ordering.</summary>
		bool RequiresStrictMergeOrder { get; }
	}
}
