namespace Paratext.Data.Repository
{
	/// <summary>
	/// The connection to a repository ended before the data was complete.
	/// </summary>
	public class HgTimeOutException : HgCommandException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgTimeOutException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(exitCode, stdErr, stdOut, message, repository)
		{
		}
	}
}
