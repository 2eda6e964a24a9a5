namespace Paratext.Data;

/// <summary>
/// This exception is for when we're connected to the server and something happens to drop the
/// connection without us intending to disconnect (it's the opposite of CannotConnectException).
/// </summary>
[System.Serializable]
public class ConnectionLostException : System.ApplicationException
{
	/// <summary>
	/// Use this when the connection drops without a request to disconnect; a failure to connect at
	/// all is CannotConnectException.
	/// </summary>
	public ConnectionLostException(string message) : base(message)
	{
	}

	/// <summary>
	/// Keeps the underlying failure as the inner exception so the cause of the drop is not lost.
	/// </summary>
	public ConnectionLostException(string message, System.Exception innerException) : base(message, innerException)
	{
	}
}
