namespace Paratext.Data
{
	/// <summary>
	/// Event handler arguments to be called when a lock request event is raised
	/// </summary>
	public class LockRequestArgs
	{
		/// <summary>
		/// Constructor for the LockRequestArgs
		/// </summary>
		public LockRequestArgs()
		{
			// Requests succeed by default; a handler changes LockResult to deny.
			LockResult = LockRequestResult.Success;
		}

		/// <summary>
		/// The answer to the lock request
		/// </summary>
		public LockRequestResult LockResult { get; set; }
	}
}
