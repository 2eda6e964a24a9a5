namespace Paratext.Data.Repository
{
	/// <summary>
	/// What one Mercurial command gave: its exit code and what it printed.
	/// </summary>
	public sealed class HgResult
	{
		/// <summary>
		/// Creates the result of a command.
		/// </summary>
		public HgResult(int errorCode, string stdErr, string stdOut)
		{
			ErrorCode = errorCode;
			StdErr = stdErr;
			StdOutNotTrimmed = stdOut;
		}

		/// <summary>
		/// The exit code of the command (0 when it succeeded).
		/// </summary>
		public int ErrorCode { get; }

		/// <summary>
		/// What the command printed on its standard error.
		/// </summary>
		public string StdErr { get; }

		/// <summary>
		/// What the command printed on its standard output, without leading or trailing white space.
		/// </summary>
		public string StdOut => StdOutNotTrimmed.Trim();

		/// <summary>
		/// What the command printed on its standard output, exactly (e.g. the contents of a file).
		/// </summary>
		public string StdOutNotTrimmed { get; }
	}
}
