namespace Paratext.Data.Repository
{
	/// <summary>
	/// Two file names of the repository differ only in case.
	/// </summary>
	public class HgCaseFoldingException : HgCommandException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgCaseFoldingException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(exitCode, stdErr, stdOut, message, repository)
		{
		}
	}
}
