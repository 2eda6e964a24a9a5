namespace Paratext.Data.Repository
{
	/// <summary>
	/// A push would create a new head in the other repository.
	/// </summary>
	public class HgPushConflictException : HgCommandException
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public HgPushConflictException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(exitCode, stdErr, stdOut, message, repository)
		{
		}
	}
}
