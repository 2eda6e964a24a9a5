namespace Paratext.Data.Repository
{
	/// <summary>
	/// How a send/receive of one project ended.
	/// </summary>
	public enum SendReceiveResultEnum
	{
		/// <summary>The project was sent and received.</summary>
		Success,
		/// <summary>The send/receive failed (see <see cref="SendReceiveResult.FailureMessage"/>).</summary>
		Failure
	}
}
