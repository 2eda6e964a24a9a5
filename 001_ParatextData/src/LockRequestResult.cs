namespace Paratext.Data
{
	/// <summary>
	/// The answer to a request for a lock.
	/// </summary>
	public enum LockRequestResult
	{
		/// <summary>The lock was given up or obtained.</summary>
		Success,
		/// <summary>The holder refused; a retry may succeed.</summary>
		Failed,
		/// <summary>The user cancelled the request.</summary>
		UserCancelled,
		/// <summary>The lock can never be obtained.</summary>
		PermanentFailure,
		/// <summary>The holder is notifying listeners before its release.</summary>
		DoingPrereleaseNotify
	}
}
