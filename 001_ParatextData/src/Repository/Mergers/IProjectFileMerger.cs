namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// This is the interface used by paratext for merging project xml files.
	/// </summary>
	public interface IProjectFileMerger
	{
		/// <summary>
		/// Merges the specified merge data.
		/// </summary>
		/// <param name="mergeData">The merge data.</param>
		void Merge(IProjectFileMergeData mergeData);
	}
}
