namespace Paratext.Data
{
	/// <summary>
	/// A write lock that refuses requests to give it up until its owner allows it.
	/// </summary>
	public interface NonStealableWriteLock : WriteLock
	{
		/// <summary>
		/// Lets another requester take the lock; <paramref name="releaseHandler"/> is called
		/// when one asks.
		/// </summary>
		void AllowToBeStolen(LockRequestHandler releaseHandler);

		/// <summary>
		/// Undoes <see cref="AllowToBeStolen"/>; pass the same handler.
		/// </summary>
		void PreventStealing(LockRequestHandler releaseHandler);
	}
}
