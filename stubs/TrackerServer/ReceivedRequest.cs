// Stand-in for the HTTP servers the library talks to (not to be had here): one request as the stand-in received it.
using System.Collections.Specialized;

namespace TrackerServer
{
	/// <summary>
	/// A request the stand-in server received.
	/// </summary>
	public sealed class ReceivedRequest
	{
		/// <summary>
		/// The HTTP method.
		/// </summary>
		public string Method { get; internal set; }

		/// <summary>
		/// The path and query, e.g. "/youtrack/api/issues?fields=idReadable".
		/// </summary>
		public string PathAndQuery { get; internal set; }

		/// <summary>
		/// The request headers.
		/// </summary>
		public NameValueCollection Headers { get; internal set; }

		/// <summary>
		/// The request body.
		/// </summary>
		public byte[] Body { get; internal set; }
	}
}
