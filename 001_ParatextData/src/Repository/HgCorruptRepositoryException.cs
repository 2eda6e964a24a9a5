namespace Paratext.Data.Repository
{
	/// <summary>
	/// A command failed because the repository is damaged.
	/// </summary>
	public class HgCorruptRepositoryException : HgCommandException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgCorruptRepositoryException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(exitCode, stdErr, stdOut, message, repository)
		{
		}
	}
}
