namespace Paratext.Data.Repository
{
	/// <summary>
	/// A command named a revision the repository does not have.
	/// </summary>
	public class HgUnknownRevisionException : HgCommandException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgUnknownRevisionException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(exitCode, stdErr, stdOut, message, repository)
		{
		}
	}
}
