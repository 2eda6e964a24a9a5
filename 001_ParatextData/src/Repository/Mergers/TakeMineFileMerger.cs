namespace Paratext.Data.Repository.Mergers
{
	/// <summary>
	/// File merger for file types that we don't care about
	/// </summary>
	public class TakeMineFileMerger : IProjectFileMerger
	{
		/// <summary>
		/// Simply do nothing since we always want to take our file
		/// </summary>
		public void Merge(IProjectFileMergeData mergeData)
		{
			// left intentionally empty
		}
	}
}
