namespace Paratext.Data.Repository.CommandClient
{
	/// <summary>
	/// What one command sent to the Mercurial command server gave.
	/// </summary>
	public sealed class CommandResult
	{
		/// <summary>
		/// Creates the result of a command.
		/// </summary>
		public CommandResult(string output, string error, int result)
		{
			Output = output;
			Error = error;
			Result = result;
		}

		/// <summary>
		/// What the command printed on its output channel.
		/// </summary>
		public string Output { get; }

		/// <summary>
		/// What the command printed on its error channel.
		/// </summary>
		public string Error { get; }

		/// <summary>
		/// The command's return code (0 when it succeeded).
		/// </summary>
		public int Result { get; }
	}
}
