namespace Paratext.Data.Repository
{
	/// <summary>
	/// Mercurial waited too long for a lock on the repository.
	/// </summary>
	public class HgLockTimeOutException : HgCommandException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgLockTimeOutException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(exitCode, stdErr, stdOut, message, repository)
		{
		}
	}
}
