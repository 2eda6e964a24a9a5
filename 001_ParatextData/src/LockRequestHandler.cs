namespace Paratext.Data
{
	/// <summary>
	/// Called on the holder of a lock when another requester asks for an overlapping scope;
	/// the handler answers through <see cref="LockRequestArgs.LockResult"/>.
	/// </summary>
	public delegate void LockRequestHandler(object sender, LockRequestArgs e);
}
