namespace Paratext.Data.Repository
{
	/// <summary>
	/// A merge failed because an untracked file differs from the one being merged in.
	/// </summary>
	public class HgMergeException : HgCommandException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgMergeException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(exitCode, stdErr, stdOut, message, repository)
		{
		}
	}
}
