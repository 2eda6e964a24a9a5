namespace Paratext.Data.Repository
{
	/// <summary>
	/// Mercurial could not lock the repository or its working folder.
	/// </summary>
	public class HgLockException : HgCommandException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgLockException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(exitCode, stdErr, stdOut, message, repository)
		{
		}
	}
}
