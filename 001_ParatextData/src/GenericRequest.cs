using System;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Paratext.Data
{
	/// <summary>
	/// An HTTP request. It goes through .NET's HttpWebRequest, or, when <see cref="RESTClient.ProxyMode"/> is
	/// "Socks", as plain HTTP/1.1 through the SOCKS 5 proxy given to <see cref="RESTClient.Setup"/>; the
	/// <see cref="GenericResponse"/> then reads the reply from the connection itself.
	/// </summary>
	public class GenericRequest
	{
		#region Member variables
		private readonly HttpWebRequest innerRequest;

		// SOCKS mode: the request is kept here and sent by GetResponse.
		private readonly WebHeaderCollection socksHeaders = new WebHeaderCollection();
		private MemoryStream socksBody;
		private ICredentials socksCredentials;
		private TcpClient tcpClient;
		private string socksMethod = "GET";
		private int socksTimeout = 100000;
		#endregion

		private GenericRequest(Uri address, bool useLastModifiedCaching)
		{
			Address = address;
			SocksMode = RESTClient.ProxyMode == "Socks";
			if (SocksMode)
				return;

			innerRequest = (HttpWebRequest)WebRequest.Create(address);
			innerRequest.CachePolicy = new HttpRequestCachePolicy(useLastModifiedCaching ?
				HttpRequestCacheLevel.Revalidate : HttpRequestCacheLevel.NoCacheNoStore);
			if (!string.IsNullOrEmpty(RESTClient.ProxyHost))
			{
				innerRequest.Proxy = new WebProxy(RESTClient.ProxyHost, RESTClient.ProxyPort);
				if (!string.IsNullOrEmpty(RESTClient.ProxyUsername))
					innerRequest.Proxy.Credentials = new NetworkCredential(RESTClient.ProxyUsername, RESTClient.ProxyPassword);
			}
		}

		/// <summary>
		/// Creates a request for the address. With useLastModifiedCaching the request leaves HTTP caching to
		/// revalidation with the server; otherwise it asks that nothing be cached ("Cache-Control: no-cache, no-store").
		/// </summary>
		public static GenericRequest Create(Uri address, bool useLastModifiedCaching)
		{
			return new GenericRequest(address, useLastModifiedCaching);
		}

		#region Properties
		/// <summary>
		/// The address the request goes to.
		/// </summary>
		internal Uri Address { get; }

		/// <summary>
		/// True when the request goes through a SOCKS proxy: a body is then given whole in
		/// <see cref="PostData"/> before <see cref="GetRequestStream"/> is called.
		/// </summary>
		public bool SocksMode { get; }

		/// <summary>
		/// The body of a request in SOCKS mode.
		/// </summary>
		public byte[] PostData { get; set; }

		/// <summary>
		/// The HTTP method (GET, POST, ...).
		/// </summary>
		public string Method
		{
			get { return SocksMode ? socksMethod : innerRequest.Method; }
			set
			{
				if (SocksMode)
					socksMethod = value;
				else
					innerRequest.Method = value;
			}
		}

		/// <summary>
		/// The User-Agent header.
		/// </summary>
		public string UserAgent
		{
			get { return SocksMode ? socksHeaders[HttpRequestHeader.UserAgent] : innerRequest.UserAgent; }
			set
			{
				if (SocksMode)
					socksHeaders[HttpRequestHeader.UserAgent] = value;
				else
					innerRequest.UserAgent = value;
			}
		}

		/// <summary>
		/// The Content-Type header.
		/// </summary>
		public string ContentType
		{
			get { return SocksMode ? socksHeaders[HttpRequestHeader.ContentType] : innerRequest.ContentType; }
			set
			{
				if (SocksMode)
					socksHeaders[HttpRequestHeader.ContentType] = value;
				else
					innerRequest.ContentType = value;
			}
		}

		/// <summary>
		/// The length of the body written to the request stream (in SOCKS mode the body's own length is sent).
		/// </summary>
		public long ContentLength
		{
			get { return SocksMode ? (PostData?.Length ?? socksBody?.Length ?? 0) : innerRequest.ContentLength; }
			set
			{
				if (!SocksMode)
					innerRequest.ContentLength = value;
			}
		}

		/// <summary>
		/// Milliseconds to wait for the server.
		/// </summary>
		public int Timeout
		{
			get { return SocksMode ? socksTimeout : innerRequest.Timeout; }
			set
			{
				if (SocksMode)
					socksTimeout = value;
				else
				{
					innerRequest.Timeout = value;
					innerRequest.ReadWriteTimeout = value;
				}
			}
		}

		/// <summary>
		/// The other headers of the request.
		/// </summary>
		public WebHeaderCollection Headers => SocksMode ? socksHeaders : innerRequest.Headers;

		/// <summary>
		/// User name and password for the server (sent as Basic authorization in SOCKS mode).
		/// </summary>
		public ICredentials Credentials
		{
			get { return SocksMode ? socksCredentials : innerRequest.Credentials; }
			set
			{
				if (SocksMode)
					socksCredentials = value;
				else
					innerRequest.Credentials = value;
			}
		}

		/// <summary>
		/// True to send the authorization with the first request rather than after the server asks for it.
		/// </summary>
		public bool PreAuthenticate
		{
			get { return SocksMode || innerRequest.PreAuthenticate; }
			set
			{
				if (!SocksMode)
					innerRequest.PreAuthenticate = value;
			}
		}

		/// <summary>
		/// True to keep the connection open for later requests (SOCKS connections are closed after each).
		/// </summary>
		public bool KeepAlive
		{
			get { return !SocksMode && innerRequest.KeepAlive; }
			set
			{
				if (!SocksMode)
					innerRequest.KeepAlive = value;
			}
		}

		/// <summary>
		/// The connection settings of the server, or null in SOCKS mode.
		/// </summary>
		public ServicePoint ServicePoint => SocksMode ? null : innerRequest.ServicePoint;
		#endregion

		#region Methods
		/// <summary>
		/// Asks only for the bytes from one offset to another (inclusive) of the resource.
		/// </summary>
		public void AddRange(int from, int to)
		{
			if (SocksMode)
				socksHeaders[HttpRequestHeader.Range] = "bytes=" + from + "-" + to;
			else
				innerRequest.AddRange(from, to);
		}

		/// <summary>
		/// The stream to write the body to (in SOCKS mode it is kept and sent by <see cref="GetResponse"/>,
		/// after <see cref="PostData"/> if that was given).
		/// </summary>
		public Stream GetRequestStream()
		{
			if (!SocksMode)
				return innerRequest.GetRequestStream();

			socksBody = new MemoryStream();
			return socksBody;
		}

		/// <summary>
		/// Sends the request (unless the body already went) and returns the server's answer. An HTTP error
		/// status throws a WebException with the status ProtocolError; no connection, a WebException with
		/// another status.
		/// </summary>
		public GenericResponse GetResponse()
		{
			if (!SocksMode)
				return GenericResponse.Create((HttpWebResponse)innerRequest.GetResponse());

			return GetSocksResponse();
		}

		/// <summary>
		/// Stops the request and frees its connection.
		/// </summary>
		public void Abort()
		{
			if (SocksMode)
				tcpClient?.Close();
			else
				innerRequest.Abort();
		}
		#endregion

		#region SOCKS
		private GenericResponse GetSocksResponse()
		{
			tcpClient = new TcpClient { ReceiveTimeout = socksTimeout, SendTimeout = socksTimeout };
			try
			{
				tcpClient.Connect(RESTClient.ProxyHost, RESTClient.ProxyPort);
				var networkStream = tcpClient.GetStream();
				OpenSocksTunnel(networkStream);

				SslStream sslStream = null;
				Stream stream = networkStream;
				if (Address.Scheme == Uri.UriSchemeHttps)
				{
					sslStream = new SslStream(networkStream);
					sslStream.AuthenticateAsClient(Address.Host);
					stream = sslStream;
				}

				var body = PostData ?? socksBody?.ToArray() ?? new byte[0];
				var head = BuildRequestHead(body.Length);
				stream.Write(head, 0, head.Length);
				stream.Write(body, 0, body.Length);
				stream.Flush();
				return GenericResponse.Create(tcpClient, sslStream, networkStream);
			}
			catch (SocketException e)
			{
				tcpClient.Close();
				throw new WebException("Unable to connect through the SOCKS proxy: " + e.Message, e,
					WebExceptionStatus.ConnectFailure, null);
			}
		}

		/// <summary>
		/// SOCKS 5 (RFC 1928): greeting, user name and password if set (RFC 1929), then CONNECT to the
		/// request's host by name.
		/// </summary>
		private void OpenSocksTunnel(Stream stream)
		{
			var withPassword = !string.IsNullOrEmpty(RESTClient.ProxyUsername);
			stream.Write(withPassword ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
			var reply = ReadSocksBytes(stream, 2);
			if (reply[1] == 2)
			{
				var user = Encoding.UTF8.GetBytes(RESTClient.ProxyUsername ?? "");
				var password = Encoding.UTF8.GetBytes(RESTClient.ProxyPassword ?? "");
				var login = new MemoryStream();
				login.WriteByte(1);
				login.WriteByte((byte)user.Length);
				login.Write(user);
				login.WriteByte((byte)password.Length);
				login.Write(password);
				stream.Write(login.ToArray());
				if (ReadSocksBytes(stream, 2)[1] != 0)
					throw new WebException("The SOCKS proxy refused the user name and password",
						WebExceptionStatus.ConnectFailure);
			}
			else if (reply[1] != 0)
				throw new WebException("The SOCKS proxy accepts none of the offered sign-in methods",
					WebExceptionStatus.ConnectFailure);

			var host = Encoding.ASCII.GetBytes(Address.Host);
			var connect = new MemoryStream();
			connect.Write(new byte[] { 5, 1, 0, 3, (byte)host.Length });
			connect.Write(host);
			connect.WriteByte((byte)(Address.Port >> 8));
			connect.WriteByte((byte)Address.Port);
			stream.Write(connect.ToArray());

			var answer = ReadSocksBytes(stream, 4);
			if (answer[1] != 0)
				throw new WebException("The SOCKS proxy could not connect (code " + answer[1] + ")",
					WebExceptionStatus.ConnectFailure);
			// Skip the bound address and port.
			var addressLength = answer[3] == 1 ? 4 : answer[3] == 4 ? 16 : ReadSocksBytes(stream, 1)[0];
			ReadSocksBytes(stream, addressLength + 2);
		}

		private static byte[] ReadSocksBytes(Stream stream, int count)
		{
			var buffer = new byte[count];
			stream.ReadExactly(buffer, 0, count);
			return buffer;
		}

		private byte[] BuildRequestHead(int bodyLength)
		{
			var head = new StringBuilder();
			head.Append(socksMethod).Append(' ').Append(Address.PathAndQuery).Append(" HTTP/1.1\r\n");
			head.Append("Host: ").Append(Address.Authority).Append("\r\n");
			var credential = socksCredentials?.GetCredential(Address, "Basic");
			if (credential != null)
			{
				var token = Convert.ToBase64String(Encoding.UTF8.GetBytes(credential.UserName + ":" + credential.Password));
				head.Append("Authorization: Basic ").Append(token).Append("\r\n");
			}
			foreach (string name in socksHeaders)
				head.Append(name).Append(": ").Append(socksHeaders[name]).Append("\r\n");
			if (bodyLength > 0 || socksMethod == "POST" || socksMethod == "PUT" || socksMethod == "PATCH")
				head.Append("Content-Length: ").Append(bodyLength).Append("\r\n");
			head.Append("Connection: close\r\n\r\n");
			return Encoding.UTF8.GetBytes(head.ToString());
		}
		#endregion
	}
}
