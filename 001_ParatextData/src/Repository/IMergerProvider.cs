namespace Paratext.Data.Repository
{
	/// <summary>
	/// Provides merge audit function for XML files used by plugins.
	/// </summary>
	public interface IMergerProvider
	{
		/// <summary>
		/// Gets the merger to handle relative file path.
		/// </summary>
		/// <param name="pluginDataFileRelPath">The plugin data file rel path.</param>
		/// <returns>The merger to handle relative file path.</returns>
		Mergers.IProjectFileMerger GetMerger(string pluginDataFileRelPath);
	}
}
