namespace Paratext.Data.Repository
{
	/// <summary>
	/// A Mercurial command ended with a failing exit code; holds what the command printed.
	/// </summary>
	public class HgCommandException : HgException
	{
		/// <summary>
		/// What the command printed on its standard error.
		/// </summary>
		public readonly string StdErr;

		/// <summary>
		/// What the command printed on its standard output.
		/// </summary>
		public readonly string StdOut;

		/// <summary>
		/// Creates the exception for a command of the given repository.
		/// </summary>
		public HgCommandException(int exitCode, string stdErr, string stdOut, string message, string repository)
			: base(message)
		{
			StdErr = stdErr;
			StdOut = stdOut;
		}
	}
}
