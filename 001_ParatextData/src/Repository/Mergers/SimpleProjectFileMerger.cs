namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// Implements a simple merger which just replaces the mine version with the newer version.
	/// </summary>
	public class SimpleProjectFileMerger : IProjectFileMerger
	{
		/// <summary>
		/// Merge the specified merge data.
		/// </summary>
		/// <param name="mergeData">The merge data.</param>
		public void Merge(IProjectFileMergeData mergeData)
		{
			PerformSimpleMerge(mergeData);
		}

		/// <summary>
		/// Performs the simple merge between two sources I.E. takes the newer version.
		/// </summary>
		/// <param name="mergeData">The merge data.</param>
		public static void PerformSimpleMerge(IProjectFileMergeData mergeData)
		{
			FileVersion mineVersion = mergeData.Mine.FileVersion;
			FileVersion theirsVersion = mergeData.Theirs.FileVersion;

			if (mineVersion != null && theirsVersion != null)
			{
				// Data changes only when Theirs is strictly newer. On a tie, Mine is kept.
				if (theirsVersion.CompareTo(mineVersion) > 0)
					mergeData.Mine.Data = mergeData.Theirs.Data;
			}
			else
			{
				// Modification times are used only when either file lacks a FileVersion.
				if (mergeData.Theirs.ModificationDateTime > mergeData.Mine.ModificationDateTime)
					mergeData.Mine.Data = mergeData.Theirs.Data;
			}
		}
	}
}
