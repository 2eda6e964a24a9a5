using System.Net;

namespace Paratext.Data;

/// <summary>
/// This exception is for when we can't connect to the server at all (e.g., a TCP or DNS error),
/// not when the connection is lost without us disconnecting (ConnectionLostException).
/// </summary>
[System.Serializable]
public class CannotConnectException : System.ApplicationException
{
	/// <summary>
	/// Optional canned status to use when building a response - for what's sent back to the
	/// HTTP client that triggered this error report.
	/// </summary>
	public HttpStatusCode StatusCode { get; private set; }

	/// <summary>
	/// The status defaults to BadRequest when the caller gives none; the parameterless constructor
	/// leaves it at the enum's zero value.
	/// </summary>
	public CannotConnectException(string message, HttpStatusCode status = HttpStatusCode.BadRequest) : base(message) => StatusCode = status;

	public CannotConnectException() { }
}
