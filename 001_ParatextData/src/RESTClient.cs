using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using NetLoc;
using PtxUtils;
using PtxUtils.Progress;

namespace Paratext.Data
{
	/// ---------------------------------------------------------------------------------------
	/// <summary>Class that acts as a wrapper for a Rest/Http server</summary>
	/// <seealso cref="IRESTClient"/>
	/// ---------------------------------------------------------------------------------------
	[ExcludeFromCodeCoverage]
	public class RESTClient : IRESTClient
	{
		#region Private classes/enums
		/// ------------------------------------------------------------------------------------
		public class CgiCallOptions
		{
			/// <summary>
			/// When a cgi call is traced, any values for query vars that use this name will not be written.
			/// See <see cref="GetSafeCgiCallForTrace(string, string)"/>
			/// </summary>
			public string UnsafeTraceField = "password";

			/// <summary>
			/// HTTP request headers. Specified here for increased flexibility over the Get. and Post
			/// methods.
			/// </summary>
			public IDictionary<string, string> Headers = new Dictionary<string, string>();
		}

		/// <summary>Enumerates possible outcomes of attempting to download the Scripture.</summary>
		public enum DLStatus
		{
			/// <summary>No download is in progress.</summary>
			None,

			/// <summary>Downloading now.</summary>
			Downloading,

			/// <summary>Restart from beginning or some prior location.</summary>
			Restart,

			/// <summary>Other, miscellaneous error.</summary>
			Error,

			/// <summary>Could not query the digest server.</summary>
			QueryFailed,

			/// <summary>There were no files to download.</summary>
			NoFiles
		}
		#endregion

		#region Data members
		private static InternetUse internetUsageMode;
		private static string proxyModeSetting = "Http";

		/// <summary>
		/// When set, this is used as the user agent for REST connections instead of the default.
		/// </summary>
		public static string OverrideApplicationAgent { get; set; }

		/// <summary>Max download retry attempts.</summary>
		private const int maxRetryAttempts = 25;
		/// <summary>Number of bytes currently downloaded of a GetStreaming() request.</summary>
		private int currDownloadSize = 0;
		/// <summary>Percentage complete of a GetStreaming() request.</summary>
		private double currDownloadPercentage = 0;
		/// <summary>Indicates whether the current download was cancelled.</summary>
		private bool cancelRequested = false;
		private NetworkCredential authentication;
		private string baseUri;

		// Proxy info
		private static string proxyHostname;
		private static int proxyPortNumber;
		private static string proxyUserName;
		private static string proxyUserPassword;

		private readonly string _applicationProductVersion;
		/// <summary>
		/// Multiplexes log statements so that logs will show which statements belong together
		/// when multiple requests are attempted concurrently
		/// </summary>
		private static volatile int sequenceCounter;

		/// <summary>
		/// Timeout in ms. Should be quite long to allow for large files.
		/// </summary>
		public int Timeout = 100000;

		#endregion

		/// ------------------------------------------------------------------------------------
		public RESTClient(string baseUri, string applicationProductVersion)
		{
			this.baseUri = baseUri;
			_applicationProductVersion = applicationProductVersion;
			// The connection limit is process-wide and is set again by every instance; it equals
			// the retry count, not a separate setting.
			ServicePointManager.DefaultConnectionLimit = maxRetryAttempts;
			// default it to true, as we always initialize the RESTClient for 
			// internet, and we always want to retry when starting the internet
			// update dialog.
			RetryOnFaillure = true;
			// The security protocol setting is app-wide, so constructing any client changes it for
			// all HTTP use in the process.
			WebRequests.SetAppWideSecurityProtocols();
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the proxy mode.
		/// </summary>
		/// <value>The proxy mode.</value>
		/// ------------------------------------------------------------------------------------
		public static string ProxyMode { get { return proxyModeSetting; } }

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the proxy host name.
		/// </summary>
		/// <value>The proxy host name.</value>
		/// ------------------------------------------------------------------------------------
		public static string ProxyHost { get { return proxyHostname; } }

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the proxy port number.
		/// </summary>
		/// <value>The proxy port number.</value>
		/// ------------------------------------------------------------------------------------
		public static int ProxyPort { get { return proxyPortNumber; } }

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the username to use for proxy authentication.
		/// </summary>
		/// <value>The proxy username.</value>
		/// ------------------------------------------------------------------------------------
		public static string ProxyUsername { get { return proxyUserName; } }

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the user's password to use for authentication with the proxy server.
		/// </summary>
		/// <value>The proxy password.</value>
		/// ------------------------------------------------------------------------------------
		public static string ProxyPassword { get { return proxyUserPassword; } }

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the application agent (user agent) that will be used for REST connections.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string ApplicationAgent
		{
			get
			{
				// A whitespace-only override is ignored and the default agent, built from the
				// product version, is used.
				if (string.IsNullOrWhiteSpace(OverrideApplicationAgent))
					return "Paratext/" + _applicationProductVersion;

				return OverrideApplicationAgent;
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post form data as a string. Returns no status code.
		/// </summary>
		/// <returns>string length is length of data in result</returns>
		public string PostFormData(CgiCallOptions options, string cgiCall, string postData)
		{
			return PostOrPutFormData(options, "POST", cgiCall, "application/x-www-form-urlencoded", postData);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post form data as a string. Returns no status code.
		/// </summary>
		/// <returns>string length is length of data in result</returns>
		public string PostFormData(string cgiCall, string postData)
		{
			return PostFormData(new CgiCallOptions(), cgiCall, postData);
		}

		/// <summary>
		/// Post form data with the MIME multi-part encoding.
		/// </summary>
		/// <param name="cgiCall"></param>
		/// <param name="args">Closure containing key/value pair string form data.</param>
		/// <param name="files">
		/// Closure containing keys that are names and values encoded files.
		/// </param>
		public string PostMultipartFormData(string cgiCall, IEnumerable<KeyValuePair<string, string>> args,
			IEnumerable<KeyValuePair<string, byte[]>> files)
		{
			var sBoundaryString = GetRandomString(30);
			var parts = GetQueue(args, files, sBoundaryString);

			return PostMultipartFormDataInternal("POST", cgiCall, "multipart/form-data; boundary=" +
				sBoundaryString, parts);
		}

		/// <summary>
		/// Encode a file to be sent multipart encoded. The data will have the appropriate
		/// MIME header before it so that the server knows the type of the file being
		/// sent.
		/// </summary>
		/// <example>
		/// <code>
		/// Dictionary&lt;string,object&gt; args = new Dictionary&lt;string,object&gt;();
		/// args["file"] = REST.EncodeFile( "File/firstupload.png", "firstupload.png",
		///		REST.GetMIMEType( "firstupload.png" ), bytes );
		///
		/// REST.PostMultipartFormData( "/RESTtest/echo.cgi", args );
		/// </code>
		/// </example>
		/// <param name="name">name of file</param>
		/// <param name="filename">name file should be in client FS</param>
		/// <param name="data">data to be put in file</param>
		/// <param name="mimeType">
		/// If null, it will be determined from the file extension
		/// </param>
		/// <returns></returns>
		public static Dictionary<string, byte[]> EncodeFile(string name, string filename, byte[] data,
			string mimeType)
		{
			// ASCII encoding turns non-ASCII characters in names into '?', so header values stay
			// 7-bit.
			var sEncoder = new ASCIIEncoding();
			var dict = new Dictionary<string, byte[]>();

			// Only determine the mime type if it's not given.
			if (string.IsNullOrEmpty(mimeType))
				mimeType = GetMIMEType(filename);

			dict["name"] = sEncoder.GetBytes(name);
			dict["filename"] = sEncoder.GetBytes(filename);
			dict["contenttype"] = sEncoder.GetBytes(mimeType);
			dict["data"] = data;
			return dict;
		}

		/// <summary>
		/// Based on a file's extension, return a MIMEType that a browser will
		/// respect.
		/// </summary>
		/// <param name="filepath">name of file to determine type for</param>
		/// <returns></returns>
		public static string GetMIMEType(string filepath)
		{
			// GetExtension returns "" when there is no extension and null for a null path; both
			// fall to the text/plain default.
			switch (Path.GetExtension(filepath)?.ToLowerInvariant())
			{
				case ".config":
					return "application/xml";
				case ".gz":
					return "application/x-gzip";
				case ".html":
				case ".htm":
					return "text/html";
				case ".log":
					return "text/plain";
				case ".mhtml":
				case ".mht":
					return "message/rfc822";
				case ".pdf":
					return "application/pdf";
				case ".ttf":
					return "application/x-font-ttf";
				case ".txt":
					return "text/plain";
				case ".ldml":
				case ".xslt":
				case ".xml":
				case ".xsl":
				case ".usx":
					return "application/xml";
				case ".zip":
					return "application/x-zip-compressed";
				default:
					return "text/plain";
			}
		}

		/// <summary>
		/// Creates a queue of byte arrays that will be part of the POST.
		/// </summary>
		private static Queue GetQueue(IDictionary<string, string> args,
			IDictionary<string, byte[]>[] files, string sBoundaryString)
		{
			const string newline = "\r\n";
			// Each part starts with "--" + boundary and CRLF; the body ends with "--" + boundary +
			// "--". The Content-Type header carries the boundary without the leading dashes.
			var sBoundary = "--" + sBoundaryString;
			var sEncoding = new ASCIIEncoding();
			var utf8Encoder = new UTF8Encoding();

			// The boundary signifies data between parameter values. Enqueue the first one so
			// that it will be inserted between parametername/parameter values.
			var parts = new Queue();
			// args must not be null here, unlike files; the public overload taking IEnumerable
			// does check args.
			foreach (var pair in args)
			{
				parts.Enqueue(sEncoding.GetBytes(sBoundary + newline));
				parts.Enqueue(sEncoding.GetBytes("Content-Type: text/plain; charset=\"utf-8\"" + newline));
				parts.Enqueue(sEncoding.GetBytes("Content-Disposition: form-data; name=\"" +
					pair.Key + "\"" + newline + newline));
				parts.Enqueue(utf8Encoder.GetBytes(pair.Value));
				parts.Enqueue(sEncoding.GetBytes(newline));
			}

			if (files != null)
			{
				foreach (var dict in files)
				{
					parts.Enqueue(sEncoding.GetBytes(sBoundary + newline));
					parts.Enqueue(sEncoding.GetBytes(
						"Content-Disposition: form-data; name=\""));

					// Each file dictionary must hold the keys "name", "filename", "contenttype"
					// and "data", as built by EncodeFile; the first three are already ASCII bytes.
					parts.Enqueue(dict["name"]);
					parts.Enqueue(sEncoding.GetBytes("\"; filename=\""));
					parts.Enqueue(dict["filename"]);
					parts.Enqueue(sEncoding.GetBytes("\"" + newline));

					parts.Enqueue(sEncoding.GetBytes("Content-Type: "));
					parts.Enqueue(dict["contenttype"]);
					parts.Enqueue(sEncoding.GetBytes(newline + newline));
					parts.Enqueue(dict["data"]);
					parts.Enqueue(sEncoding.GetBytes(newline));
				}
			}

			// Post the final boundary delimiter by itself.
			parts.Enqueue(sEncoding.GetBytes(sBoundary + "--"));
			return parts;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Posts form data with the specified MIME type.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string PutFormData(CgiCallOptions options, string cgiCall,
			string putData, string dataType = "json")
		{
			return PostOrPutFormData(options, "PUT", cgiCall, "application/" + dataType,
				putData);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Delete form data. Returns no status code.
		/// </summary>
		/// <returns>string length is length of data in result</returns>
		public string Delete(string cgiCall)
		{
			return Delete(new CgiCallOptions(), cgiCall);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Delete form data. Returns no status code.
		/// </summary>
		/// <returns>string length is length of data in result</returns>
		public string Delete(CgiCallOptions options, string cgiCall)
		{
			return GetInternal(options, cgiCall, "DELETE", new string[] { });
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Head form data.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string Head(CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			if (queryvars == null)
				queryvars = new string[] { };

			if (cgiCall == null)
				cgiCall = string.Empty;

			return GetInternal(options, cgiCall, "HEAD", queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post form data as a string. Returns no status code.
		/// </summary>
		/// <returns></returns>
		/// ------------------------------------------------------------------------------------
		public string PostJsonFormData(CgiCallOptions options, string cgiCall, string postData)
		{
			return PostOrPutFormData(options, "POST", cgiCall, "application/json", postData);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post form data as a string. Returns no status code.
		/// </summary>
		/// <returns></returns>
		/// ------------------------------------------------------------------------------------
		public string PatchJsonFormData(CgiCallOptions options, string cgiCall, string postData)
		{
			return PostOrPutFormData(options, "PATCH", cgiCall, "application/json", postData);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Get data from the server. Sends the data in the cgi-call as a query if it is
		/// less than 1k in length. Otherwise sends the contents as a post. The reason that
		/// we don't always send data as a query is because some server configurations
		/// (tested on apache2 and resin) do not uri-encode the query as it gets sent. The
		/// Post method is used for this since there seems to be more support for encoding
		/// the data. Though ultimately, the CGI can differentiate between POST and GET
		/// (replysent=0).
		/// </summary>
		/// <returns>data resulting from GET</returns>
		/// ------------------------------------------------------------------------------------
		public string GetOrPost(string cgiCall, params string[] queryvars)
		{
			return GetOrPost(new CgiCallOptions(), cgiCall, queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Get data from the server. Sends the data in the cgi-call as a query if it is
		/// less than 1k in length. Otherwise sends the contents as a post. The reason that
		/// we don't always send data as a query is because some server configurations
		/// (tested on apache2 and resin) do not uri-encode the query as it gets sent. The
		/// Post method is used for this since there seems to be more support for encoding
		/// the data. Though ultimately, the CGI can differentiate between POST and GET
		/// (replysent=0).
		/// </summary>
		/// <returns>string length is length of data in result</returns>
		/// ------------------------------------------------------------------------------------
		public string GetOrPost(CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			// EncodeQuery(false) is used because the '?' is added below only for the GET branch;
			// the POST body must not start with '?'.
			var queryString = EncodeQuery(false, queryvars);

			if (queryString == "")
				return Get(options, cgiCall);

			// Microsoft recommends 2083 is a safe max length for GET,
			// Given the length of our base URL of about 100 characters,
			// and allowing some more space for parameters than normal,
			// a value of 1024 gives us a margin of error.
			if (queryString.Length <= 1024)
				return Get(options, cgiCall + "?" + queryString);

			return PostFormData(options, cgiCall, queryString);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Posts the specified cgi call.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string Post(string cgiCall, params string[] queryvars)
		{
			return Post(new CgiCallOptions(), cgiCall, queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Posts the specified cgi call.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string Post(CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			string queryString = EncodeQuery(false, queryvars);

			return PostFormData(options, cgiCall, queryString);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Get data from the server using the stream mechanism.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public byte[] GetStreaming(CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			// GetStreamingInternal buffers in memory and never writes to this temp path; the name
			// is generated only to be passed along.
			var outputFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			return GetStreamingInternal(options, cgiCall, outputFile, queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Download data and write to an output file.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public bool GetFile(CgiCallOptions options, string cgiCall, string outputFile,
			params string[] queryvars)
		{
			bool bSucceeded;

			// Since we're appending, don't use a using.
			FileStream outputStream = new FileStream(outputFile, FileMode.Append);
			try
			{
				bSucceeded = GetStreamingInternalWrapped(options, cgiCall, outputStream, queryvars);
			}
			finally
			{
				outputStream.Flush();
				outputStream.Close();
			}

			return bSucceeded;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post data as a stream to the server.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void PostStreaming(byte[] data, string cgiCall, params string[] queryvars)
		{
			PostStreaming(new CgiCallOptions(), data, cgiCall, queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post data as a stream to the server.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void PostStreaming(CgiCallOptions options, byte[] data, string cgiCall, params string[] queryvars)
		{
			PostStreaming(options, new MemoryStream(data), cgiCall, queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post data as a stream to the server.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void PostStreaming(Stream data, string cgiCall, params string[] queryvars)
		{
			PostStreaming(new CgiCallOptions(), data, cgiCall, queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post data as a stream to the server.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void PutStreaming(Stream data, string cgiCall, params string[] queryvars)
		{
			PostStreamingInternalWithoutBatching(new CgiCallOptions(), data, cgiCall, "PUT", queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post data as a stream to the server.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void PostStreaming(CgiCallOptions options, Stream data, string cgiCall, params string[] queryvars)
		{
			PostStreamingInternal(options, data, cgiCall, "POST", queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Setup Internet access.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public static void Setup(InternetUse usageMode, string proxyMode, string proxyHost, int proxyPort,
			string proxyUser, string proxyPass)
		{
			// The proxy settings are static and apply to every instance. Any mode other than empty
			// or "Http" becomes "Socks", so an unknown value selects SOCKS.
			internetUsageMode = usageMode;
			// if the proxy mode is empty or set to HTTP, then use HTTP.
			if (string.IsNullOrEmpty(proxyMode) || proxyMode == "Http")
				proxyModeSetting = "Http";
			else
			{
				proxyModeSetting = "Socks";
			}

			proxyHostname = proxyHost;
			proxyPortNumber = proxyPort;
			proxyUserName = proxyUser;
			proxyUserPassword = proxyPass;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets/sets the base uri used to construct service REST requests.
		/// </summary>
		/// <remarks>The trailing slash should be included. Callers should not include a trailing
		/// slash in the cgiCall parameter for service methods.
		/// </remarks>
		/// ------------------------------------------------------------------------------------
		public string BaseUri
		{
			get { return baseUri; }
			set { baseUri = value; }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets/sets the JSON Web Token used to obtain a temporary password. Leave this null
		/// if using conventional username/password authentication.
		/// </summary>
		/// <value>The JWT.</value>
		/// ------------------------------------------------------------------------------------
		public string JwtToken { get; set; }

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Determines whether to retry when a download fails, or to just immediately
		/// error out.  Basically, we only retry if we're in the initial update 'wizard',
		/// otherwise we want to just immediately fail with some kind of error message.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public bool RetryOnFaillure { get; set; }

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Determines whether ModifiedSince / NotModified headers should be used. This only
		/// applies to requests with a method of GET or HEAD.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public bool UseLastModifiedCaching { get; set; }

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Set up some authentication information.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void SetAuthentication(string newUsername, string newPassword)
		{
			authentication = new NetworkCredential(newUsername, newPassword);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Get data from the server.
		/// </summary>
		/// <returns>string length is length of data in result</returns>
		/// ------------------------------------------------------------------------------------
		public virtual string Get(string cgiCall, params string[] queryvars)
		{
			return Get(new CgiCallOptions(), cgiCall, queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Makes a request using base uri to the CGI/url with no args.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string Get(CgiCallOptions options)
		{
			return Get(options, "");
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Get data from the server.
		/// </summary>
		/// <returns>string length is length of data in result</returns>
		/// ------------------------------------------------------------------------------------
		public string Get(CgiCallOptions options, string cgiCall, params string[] queryvars)
		{
			if (queryvars == null)
				queryvars = new string[] { };

			if (cgiCall == null)
				cgiCall = string.Empty;

			return GetInternal(options, cgiCall, "GET", queryvars);
		}

		///<summary>
		/// Useful for converting a dictionary of name, value pairs to cgi call format.
		///</summary>
		///<param name="cgiUriWithoutArgs"></param>
		///<param name="queryArgValuePairs"></param>
		///<returns></returns>
		public static string BuildCgiCall(string cgiUriWithoutArgs, Dictionary<string, string> queryArgValuePairs)
		{
			return cgiUriWithoutArgs + EncodeQuery(true, ConvertDictionaryToQueryVars(queryArgValuePairs));
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Get data from the server using the stream mechanism.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public byte[] GetStreaming(string cgiCall, params string[] queryvars)
		{
			return GetStreaming(new CgiCallOptions(), cgiCall, queryvars);
		}
		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Download data and write to an output file.
		/// </summary>
		/// <param name="cgiCall"></param>
		/// <param name="outputFile"></param>
		/// <param name="queryvars"></param>
		/// ------------------------------------------------------------------------------------
		public bool GetFile(string cgiCall, string outputFile, params string[] queryvars)
		{
			return GetFile(new CgiCallOptions(), cgiCall, outputFile, queryvars);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the current download progress.
		/// </summary>
		/// <returns>Double from 0.0..1.0</returns>
		/// ------------------------------------------------------------------------------------
		public double GetCurrProgress()
		{
			return currDownloadPercentage;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the current status. Available if you need to poll.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public RESTClient.DLStatus GetCurrStatus()
		{
			// A finished download reads as Restart (percentage 1.0); both 0 and a reset after
			// cancel read as None.
			if (currDownloadPercentage > 0.0 && currDownloadPercentage < 1.0)
				return DLStatus.Downloading;

			return (currDownloadPercentage >= 1.0 ? DLStatus.Restart : DLStatus.None);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Attempts to cancel the transfer. Terminate the connection and reroll back the
		/// current progress.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void CancelCurrentDownload()
		{
			// The flag is read and cleared by the download loop; it has no effect on uploads or on
			// non-streaming calls.
			cancelRequested = true;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Get the current file size.
		/// </summary>
		/// <returns>returns zero before valid results</returns>
		/// ------------------------------------------------------------------------------------
		public long GetCurrFileSize()
		{
			return currDownloadSize;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Returns the cgi call that will be written when a cgi call is traced.
		/// For example, potentially sensitive data (such as a password) is not actually traced.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		internal static string GetSafeCgiCallForTrace(string cgiCall, string unsafeField = "password")
		{
			// For example, makes it such that LOGON&pass=mypassword&appvers=... yields LOGON&appvers=...
			var traceCgiCall = Regex.Replace(cgiCall, Regex.Escape(unsafeField) + "=.*?(&|$)", "");

			// If the cgi call isn't very short, restrict its length to something closer to the purpose at hand.
			const int maxSafeTraceCgiCallLength = 100;
			// Truncation happens only above 205 characters (two 100-character ends plus the
			// 5-character " ... "), so a string is never cut into something longer than itself.
			// Example: a 300-character call logs as 100 + " ... " + the last 100.
			if (traceCgiCall.Length > (maxSafeTraceCgiCallLength * 2) + 5 /* for " ... " */)
				traceCgiCall = traceCgiCall.Substring(0, maxSafeTraceCgiCallLength) + " ... " + traceCgiCall.Substring(traceCgiCall.Length - maxSafeTraceCgiCallLength);

			return traceCgiCall;
		}

		/// ------------------------------------------------------------------------------------
		internal static string EncodeQuery(bool isQuery, params string[] queryvars)
		{
			if (queryvars == null)
				throw new ArgumentNullException("queryvars");

			if (queryvars.Length == 0)
				return "";

			// The arguments must alternate name, value. Names are appended as given, so the caller
			// must already have encoded them; only values are escaped here.
			if (queryvars.Length % 2 != 0)
				throw new ArgumentException("Query variables must come in (name, value) pairs.");

			var query = new StringBuilder();

			for (var i = 0; i < queryvars.Length; i++)
			{
				var qvar = queryvars[i];

				if (qvar == null)
					throw new ArgumentException("Query variables must come in non-null (name, value) pairs.");

				// The first name gets a leading '?' only when isQuery is true; form bodies and
				// GetOrPost's own '?' use false to avoid a doubled '?'.
				if (i == 0)
				{
					if (isQuery) // Handle GET query string
						query.Append('?');

					// Append uri encoded variable
					query.Append(qvar);
				}
				else if (i % 2 == 0)
				{
					// Append uri encoded variable and separator. At this point
					// the variable name contains a '=' character and is already
					// encoded properly.
					query.Append("&" + qvar);
				}
				else
				{
					// Append variable value uri encoded
					query.Append("=" + StringUtils.EscapeLongDataString(qvar));
				}
			}

			return query.ToString();
		}

		#region Private methods

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Disables keep-alive on Mono unless the NETWORK_ENABLE_KEEPALIVE environment
		/// variable is set.
		/// </summary>
		/// <param name="req"></param>
		private void MonoDisableKeepAlive(GenericRequest req)
		{
			if (Platform.IsMono && string.IsNullOrEmpty(Environment.GetEnvironmentVariable("NETWORK_ENABLE_KEEPALIVE")))
				req.KeepAlive = false;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Set authentication information for the given request.
		/// </summary>
		private void SetAuthentication(GenericRequest request)
		{
			// Username and password credentials take priority; the bearer token is sent only when
			// no credentials were set.
			if (authentication != null)
				request.Credentials = authentication;
			else if (JwtToken != null)
			{
				request.PreAuthenticate = true;
				request.Headers.Add("Authorization", "Bearer " + JwtToken);
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Connect to the remote service.
		/// </summary>
		/// <returns>string length is length of data in result</returns>
		/// ------------------------------------------------------------------------------------
		private string GetInternal(CgiCallOptions options, string cgiCall, string method, string[] queryvars)
		{
			if (queryvars.Length != 0)
				cgiCall += EncodeQuery(true, queryvars);

			var restUri = new Uri(baseUri + cgiCall);
			VerifyUri(restUri.AbsoluteUri);

			var request = GenericRequest.Create(restUri, UseLastModifiedCaching);

			method = method.ToUpper();
			request.Method = method;
			request.UserAgent = ApplicationAgent;

			SetAuthentication(request);

			request.Timeout = Timeout;

			AddHeaders(request, options.Headers);
			MonoDisableKeepAlive(request);

			string sResponse = "";
			var sequenceID = 0;

			var watch = Stopwatch.StartNew();
			try
			{
				// used for tracing...
				var traceCgiCall = GetSafeCgiCallForTrace(cgiCall, options.UnsafeTraceField);
				sequenceID = sequenceCounter++;

				Trace.TraceInformation("REST Base Url: {0}", baseUri);

				Trace.TraceInformation("REST {3} call   [{0}]: length = {1}, value = {2}",
					sequenceID, cgiCall.Length, traceCgiCall, method);

				using (var response = request.GetResponse())
				{
					// BadRequest is turned into a protocol-error WebException here so that it goes
					// through the same HttpException path below as other status errors.
					switch (response.StatusCode)
					{
						// 204 No Content returns null, not "", so callers can tell an empty
						// success from an empty body.
						case HttpStatusCode.NoContent:
							return null;
						case HttpStatusCode.BadRequest:
							//resin does not consider a HttpStatusCode.BadRequest as an error but as a ServerProtocolViolation.
							throw new WebException("The remote server returned an error: (400) Bad Request.", WebExceptionStatus.ProtocolError);
						default:
							//Read the response
							sResponse = response.GetResult();

							return sResponse;
					}
				}
			}
			catch (WebException e)
			{
				if (e.Status == WebExceptionStatus.ProtocolError)
				{
					var httpWebException = HttpException.Create(e, request);
					Trace.TraceWarning("REST ProtocolError = {0}", httpWebException.Message);
					// The override hook may act on the error (for example, by refreshing state),
					// but its result is ignored and the exception is always rethrown.
					TryHandleHttpException(httpWebException);
					throw httpWebException;
				}
				var errorMessage = e.Message;
				if (e.InnerException != null)
				{
					errorMessage += e.InnerException.Message;
				}

				var webResponse = e.Response as HttpWebResponse;
				var httpStatusCode = webResponse == null ? 400 : (int)webResponse.StatusCode;
				throw new CannotConnectException(errorMessage, (HttpStatusCode)httpStatusCode);
			}
			catch (IOException ex)
			{
				throw new ConnectionLostException(String.Format("IOException : {0}", ex.Message));
			}
			finally
			{
				// sResponse starts as "" and is assigned only after a response body is read, so
				// this log never sees null; null returns leave it empty.
				Trace.TraceInformation("REST {4} return [{0}] ({1} ms): length = {2}, value = {3}",
					sequenceID, watch.ElapsedMilliseconds, sResponse.Length, sResponse.Length <= 205 ? sResponse : sResponse.Substring(0, 100) + " ... " + sResponse.Substring(sResponse.Length - 100), method);
				// Abort runs after every call, including successful ones, to release the
				// connection; its own failures are suppressed so they cannot hide the real result
				// or exception.
				ErrorUtils.IgnoreErrors("Cancelling HTTP Request that has failed", request.Abort);
			}
		}

		/// ------------------------------------------------------------------------------------
		private static void AddHeaders(GenericRequest req, IDictionary<string, string> headers)
		{
			if (headers.Count > 0)
				foreach (var header in headers)
					req.Headers.Add(header.Key, header.Value);
		}

		/// <summary>
		/// Generic method to allow certain exceptions to be handled or just rethrown
		/// </summary>
		/// <param name="httpE"></param>
		/// <returns></returns>
		protected virtual bool TryHandleHttpException(HttpException httpE)
		{
			return false;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post or Put form data as a string. Returns no status code.
		/// </summary>
		/// <returns>string is no indication of success</returns>
		/// ------------------------------------------------------------------------------------
		private string PostOrPutFormData(CgiCallOptions options, string method, string cgiCall,
			string contentType, string postData)
		{
			var restUri = new Uri(baseUri + cgiCall);
			VerifyUri(restUri.AbsoluteUri);

			var request = GenericRequest.Create(restUri, false);
			request.UserAgent = ApplicationAgent;
			SetAuthentication(request);

			request.Timeout = Timeout;
			MonoDisableKeepAlive(request);

			string sResponse = "";

			request.Method = method;
			if (request.ServicePoint != null)
			{
				// Turn off Expect100Continue.
				request.ServicePoint.Expect100Continue = false;
			}

			request.ContentType = contentType;
			AddHeaders(request, options.Headers);

			var encoding = new UTF8Encoding();
			var data = encoding.GetBytes(postData);
			var watch = Stopwatch.StartNew();

			var sequenceID = sequenceCounter++;
			var traceCgiCall = GetSafeCgiCallForTrace(cgiCall, options.UnsafeTraceField);

			Trace.TraceInformation("REST Base Url: {0}", baseUri);

			Trace.TraceInformation("REST {3} call   [{0}]: length = {1}+{4}, value = {2}",
				sequenceID, cgiCall.Length, traceCgiCall, method, data.Length);

			try
			{
				// In SOCKS mode the body is handed over whole through PostData, and
				// GetRequestStream is called only to trigger sending; no ContentLength or stream
				// write is done.
				if (request.SocksMode)
				{
					// Have to do this for SOCKS to work. Hopefully now they will pay the bounty.
					request.PostData = data;
					request.GetRequestStream();
				}
				else
				{
					request.ContentLength = data.Length;
					var requestStream = request.GetRequestStream();

					requestStream.Write(data, 0, data.Length);
				}

				using (var response = request.GetResponse())
				{
					// A body that cannot be read yields "", which differs from null (204) and from the
					// body text.
					if (response.GetResponseStream().CanRead)
					{
						//Same issue when preauthenticate is set to true.
						//We need to pass the HttpStatusCode to check if it has returned
						//No content.
						if (response.StatusCode == HttpStatusCode.NoContent)
							return null;
						return response.GetResult();
					}
					return "";
				}
			}
			catch (WebException e)
			{
				if (e.Status == WebExceptionStatus.ProtocolError)
				{
					var httpWebException = HttpException.Create(e, request);
					Trace.TraceWarning("RestClient.PostOrPutFormData exception = {0}", httpWebException.Message);
					throw httpWebException;
				}
				var errorMessage = e.Message;
				if (e.InnerException != null)
				{
					errorMessage += e.InnerException.Message;
				}

				throw new CannotConnectException(errorMessage, HttpStatusCode.BadRequest);
			}
			catch (IOException ex)
			{
				throw new ConnectionLostException("IOException : " + ex.Message);
			}
			finally
			{
				Trace.TraceInformation("REST {4} return [{0}] ({1} ms): length = {2}, value = {3}",
					sequenceID, watch.ElapsedMilliseconds, sResponse.Length,
					sResponse.Length <= 205 ? sResponse : sResponse.Substring(0, 100)
					+ " ... " + sResponse.Substring(sResponse.Length - 100),
					method);
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Downloads data from the remote rest service. Used by both GetStreaming and GetFile.
		/// </summary>
		/// <returns>Null if error or still in failure...</returns>
		/// ------------------------------------------------------------------------------------
		private byte[] GetStreamingInternal(CgiCallOptions options, string cgiCall, string outputFile,
			params string[] queryvars)
		{
			byte[] fileData = null;

			// The initial 4 MB capacity only reduces regrowth; ToArray copies just the bytes
			// written, and null is returned when the download ended without success.
			using (var outputStream = new MemoryStream(4096 * 1024))
				try
				{
					if (GetStreamingInternalWrapped(options, cgiCall, outputStream, queryvars))
						fileData = outputStream.ToArray();
				}
				finally
				{
					outputStream.Close();
				}

			return fileData;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Performs the real Streaming functions.
		/// </summary>
		/// <param name="cgiCall">The cgi call.</param>
		/// <param name="outputStream">Stream where the results are to put put</param>
		/// <returns>True if success, false if it requires re-calling</returns>
		/// ------------------------------------------------------------------------------------
		private bool GetStreamingInternalWrapped(CgiCallOptions options, string cgiCall,
			Stream outputStream, params string[] queryvars)
		{
			// The stream's position on entry is the resume point: GetFile opens in Append mode, so
			// an earlier partial file makes the first request ask for the remaining range. The
			// cast to int limits resumable files to int.MaxValue bytes.
			var offset = (int)outputStream.Position;

			cgiCall += EncodeQuery(true, queryvars);

			var restUri = new Uri(baseUri + cgiCall);
			VerifyUri(restUri.AbsoluteUri);

			var sequenceID = sequenceCounter++;
			var watch = Stopwatch.StartNew();

			var traceCgiCall = GetSafeCgiCallForTrace(cgiCall, options.UnsafeTraceField);

			Trace.TraceInformation("REST Base Url: {0}", baseUri);

			Trace.TraceInformation("REST GetStreaming call     [{0}]: length = {1}, value = {2}",
				sequenceID, cgiCall.Length, traceCgiCall);

			// The counters are reset for each call, so the progress reported reflects only the
			// current download.
			currDownloadPercentage = 0;
			currDownloadSize = 0;

			int errors = 0;
			Exception error = null;

			IProgressSession transferProgress = null;

			while (true)
			{
				// Cancellation is checked before each attempt, so a cancel made during the retry
				// sleep takes effect without another request. The flag is cleared here so that the
				// next download starts uncancelled.
				if (cancelRequested || Progress.Mgr.Cancelled)
				{
					Progress.Mgr.Cancel();

					if (transferProgress != null)
						transferProgress.Dispose();

					currDownloadPercentage = 0;
					currDownloadSize = 0;
					cancelRequested = false;
					return false;
				}

				var request = GenericRequest.Create(restUri, false);
				SetAuthentication(request);

				request.UserAgent = ApplicationAgent;
				request.Method = "GET";
				request.KeepAlive = true;
				AddHeaders(request, options.Headers);
				MonoDisableKeepAlive(request);

				// we're doing a resume - so request the remaining part of the file...
				if (outputStream.Position > 0)
				{
					// The range starts at the bytes already held; on a retry after a dropped
					// connection, offset has advanced by what was written, so only the missing
					// tail is requested.
					request.AddRange(offset, int.MaxValue);

					Trace.TraceInformation("REST GetStreaming recall   [{0}] ({1} ms): offset = {2}, length = {3}",
						sequenceID, watch.ElapsedMilliseconds, offset, outputStream.Position);
				}

				try
				{
					using (var response = request.GetResponse())
					using (var inputStream = response.GetResponseStream())
					{
						// Downloading zero bytes means the download is complete.
						if (response.ContentLength == 0)
							return true;

						// Assume we're re-downloading the remaining data (offset) plus all
						// that the server has
						if (currDownloadSize == 0)
							currDownloadSize = offset + (int)response.ContentLength;

						if (transferProgress == null)
							transferProgress = Progress.Mgr.StartTask(0, currDownloadSize);

						int curSize;

						long nextTraceIncrement = 0;

						// The 20 KB read buffer also bounds how often progress and the cancel
						// check run.
						var buf = new Byte[20480];
						do
						{
							transferProgress.Value = offset;

							// Alter the text a little.
							transferProgress.Text = String.Format("{0}/{1} K",
								offset / 1024, currDownloadSize / 1024);

							// never read more than currDownloadSize.
							int toRead = currDownloadSize - offset;
							if (toRead < 0)
								return false; // server is giving us more than we asked for!?

							// Read may return 0 when the server closes early; the loop then ends
							// with offset short of the total and falls through to the retry path
							// below without an exception.
							curSize = inputStream.Read(buf, 0, Math.Min(toRead, 20480));
							outputStream.Write(buf, 0, curSize);
							offset += curSize;

							// Progress is traced on the first read and then after each further
							// 200000 bytes or so, which keeps the log short on large files.
							if (nextTraceIncrement == 0 || offset - nextTraceIncrement > 200000)
							{
								Trace.TraceInformation("REST GetStreaming progress [{0}] ({1} ms): offset = {2}",
									sequenceID, watch.ElapsedMilliseconds, offset);
								nextTraceIncrement = offset;
							}

							Progress.Mgr.EndProgressIfCancelled();

							// Progress is a fraction 0..1 of the total. Example: 512000 of 1024000
							// bytes gives 0.5.
							currDownloadPercentage = offset / (double)currDownloadSize;
						}
						while (curSize > 0 && offset < currDownloadSize && !cancelRequested && !Progress.Mgr.Cancelled);

						if (cancelRequested || Progress.Mgr.Cancelled)
						{
							Progress.Mgr.Cancel();

							if (transferProgress != null)
								transferProgress.Dispose();

							currDownloadPercentage = 0;
							currDownloadSize = 0;
							cancelRequested = false;
							return false;
						}

						// Only an exact match with the expected total counts as success; a shorter
						// stream drops out of the using block and loops for another ranged
						// request.
						if (offset == currDownloadSize)
						{
							transferProgress.Dispose();
							// we're done downloading...
							currDownloadPercentage = 1.0;
							Trace.TraceInformation("REST GetStreaming result   [{0}] ({1} ms): length = {2}",
								sequenceID, watch.ElapsedMilliseconds, offset);

							return true;
						}
					}
					// Else downloading is not complete.
				}
				catch (WebException e)
				{
					error = e;
					// Protocol errors (HTTP status errors) are not retried; only transport and I/O
					// failures count toward the retry limit.
					if (e.Status == WebExceptionStatus.ProtocolError)
					{
						var httpWebException = HttpException.Create(e, request);
						Trace.TraceWarning("RESTClient.GetStreamingInternal exception = {0}", httpWebException.Message);
						throw httpWebException;
					}
					Trace.TraceError("GetStreaming failed with {0}", e);

					Progress.Mgr.EndProgressIfCancelled();

					if (transferProgress != null)
						transferProgress.Text = Localizer.Str("RESTClient_1", "Connection to server lost. Retrying...");

					// Sleep for a bit to try and allow the network connection to recover
					Thread.Sleep(2000);
				}
				catch (IOException e)
				{
					error = e;
					Trace.TraceError("GetStreaming failed with {0}", e);

					Progress.Mgr.EndProgressIfCancelled();

					if (transferProgress != null)
						transferProgress.Text = Localizer.Str("RESTClient_2", "Connection to server lost. Retrying...");

					// Sleep for a bit to try and allow the network connection to recover
					Thread.Sleep(2000);
				}

				// With RetryOnFaillure off, the first failure ends the loop. Otherwise up to
				// maxRetryAttempts (25) retries follow the first attempt, each after a 2 s pause,
				// before the final exception.
				if (!RetryOnFaillure ||
					++errors > maxRetryAttempts)
					break;
			}

			// Reached only after retries are exhausted or disabled; the last transport error is
			// attached.
			throw new ApplicationException("Too many retry attempts during get", error);
		}
		#endregion

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Post form data with the MIME multi-part encoding.
		/// </summary>
		/// <param name="cgiCall"></param>
		/// <param name="args">Closure containing key/value pair string form data.</param>
		/// <param name="files">
		/// Closure containing keys that are names and values encoded files.
		/// </param>
		/// ------------------------------------------------------------------------------------
		public string PostMultiPartFormData(CgiCallOptions options, string cgiCall,
			IDictionary<string, string> rgArgs, IDictionary<string, byte[]>[] rgFiles)
		{
			var sBoundaryString = GetRandomString(30);
			var parts = GetQueue(rgArgs, rgFiles, sBoundaryString);

			var contentType = "multipart/form-data; boundary=" + sBoundaryString;
			return PostMultiPartFormData(options, cgiCall, contentType, parts);
		}

		/// ------------------------------------------------------------------------------------
		private string PostMultiPartFormData(CgiCallOptions options, string cgiCall,
			string contentType, Queue parts)
		{
			var restUri = new Uri(baseUri + cgiCall);
			VerifyUri(restUri.AbsoluteUri);

			var request = GenericRequest.Create(restUri, false);
			request.UserAgent = ApplicationAgent;
			SetAuthentication(request);

			request.Timeout = Timeout;
			MonoDisableKeepAlive(request);

			String sResponse = "";

			request.Method = "POST";
			if (request.ServicePoint != null)
			{
				// Turn off Expect100Continue.
				request.ServicePoint.Expect100Continue = false;
			}

			request.ContentType = contentType;

			// Determine data length
			int cb = 0;
			// The queue is enumerated, not dequeued, so the same parts can be summed here and
			// written again below.
			foreach (byte[] part in parts) { cb += part.Length; }

			AddHeaders(request, options.Headers);
			var watch = Stopwatch.StartNew();

			var sequenceID = sequenceCounter++;
			var traceCgiCall = GetSafeCgiCallForTrace(cgiCall, options.UnsafeTraceField);

			Trace.TraceInformation("REST Base Url: {0}", baseUri);

			Trace.TraceInformation("REST PostMultiPart call     [{0}]: length = {1}, value = {2}",
				sequenceID, cgiCall.Length, traceCgiCall);

			try
			{
				if (request.SocksMode)
				{
					// Have to do this for SOCKS to work. Hopefully now they will pay the bounty.
					// But this also means we have to calc the FULL size of the data to avoid any hanging.
					var data = new Byte[cb];
					int index = 0;
					foreach (byte[] part in parts)
					{
						part.CopyTo(data, index);
						index += part.Length;
					}
					request.PostData = data;
					request.GetRequestStream();
				}
				else
				{
					request.ContentLength = cb;
					using (var requestStream = request.GetRequestStream())
						foreach (byte[] part in parts)
							requestStream.Write(part, 0, part.Length);
				}

				using (var response = request.GetResponse())
				{
					if (response.StatusCode == HttpStatusCode.NoContent)
						return null;
					sResponse = response.GetResult();
					return sResponse;
				}
			}
			catch (WebException e)
			{
				if (e.Status == WebExceptionStatus.ProtocolError)
				{
					var httpWebException = HttpException.Create(e, request);
					Trace.TraceWarning("RESTClient PostMultiPartFormData exception = {0}", httpWebException.Message);
					throw httpWebException;
				}
				var errorMessage = e.Message;
				if (e.InnerException != null)
				{
					errorMessage += e.InnerException.Message;
				}

				throw new CannotConnectException(errorMessage, HttpStatusCode.BadRequest);
			}
			catch (IOException ex)
			{
				throw new ConnectionLostException(String.Format("IOException : {0}", ex.Message));
			}
			finally
			{
				Trace.TraceInformation("REST POST return ({0} ms): length = {1}, value = {2}",
					watch.ElapsedMilliseconds, sResponse.Length,
					sResponse.Length <= 205 ? sResponse : sResponse.Substring(0, 100)
					+ " ... " + sResponse.Substring(sResponse.Length - 100));
			}
		}

		/// ------------------------------------------------------------------------------------
		private void PostStreamingInternal(CgiCallOptions options, Stream data, string cgiCall,
			string method, params string[] queryvars)
		{
			long offset = 0;
			var retry = false;
			var errorCount = 0;

			cgiCall += EncodeQuery(true, queryvars);

			var restUri = new Uri(baseUri + cgiCall);
			VerifyUri(restUri.AbsoluteUri);

			var sequenceID = sequenceCounter++;
			var watch = Stopwatch.StartNew();

			var traceCgiCall = GetSafeCgiCallForTrace(cgiCall, options.UnsafeTraceField);

			Trace.TraceInformation("REST Base Url: {0}", baseUri);

			Trace.TraceInformation("REST PostStreaming call     [{0}]: length = {1}, value = {2}",
				sequenceID, cgiCall.Length, traceCgiCall);

			// The 5 KB buffer matches the inner write step, so a 256 KB chunk is sent as 52
			// writes, with a cancel check after each.
			var buf = new Byte[5 * 1024];

			Exception error = null;
			// Progress counts in kilobytes, cast to int, so values stay in range for files far
			// above 2 GB in bytes.
			using (var transferProgress = Progress.Mgr.StartTask(0, (int)(data.Length / 1024)))
			{
				while (true)
				{
					var request = GenericRequest.Create(restUri, false);
					request.KeepAlive = true;
					MonoDisableKeepAlive(request);
					SetAuthentication(request);

					request.UserAgent = ApplicationAgent;
					request.Method = method;
					request.ContentType = "application/octet-stream";

					// Normal chunks are 256 KB; after a failure the next chunk drops to 5 KB so
					// that less is resent if the link is still unstable, then returns to 256 KB
					// once that chunk is sent.
					var bytesToSend = (int)Math.Min(retry ? (5 * 1024) : (256 * 1024), data.Length - offset);
					retry = false;
					var rangeTop = offset + bytesToSend;

					AddHeaders(request, options.Headers);

					request.ContentLength = bytesToSend;
					// Content-Range uses inclusive ends. Example: offset 0 with 262144 bytes of a
					// 1000000-byte stream gives "bytes 0-262143/1000000".
					request.Headers["Content-Range"] = String.Format(" bytes {0}-{1}/{2}",
						offset, rangeTop - 1, data.Length);

					if (offset > 0)
					{
						Trace.TraceInformation("REST PostStreaming recall   [{0}] ({1} ms): offset = {2}, length = {3}",
							sequenceID, watch.ElapsedMilliseconds, offset, data.Length);
					}

					try
					{
						using (var outputStream = request.GetRequestStream())
						{
							while (offset < rangeTop)
							{
								transferProgress.Value = (int)(offset / 1024);

								// Alter the text a little.
								transferProgress.Text = String.Format("{0}/{1} K",
									offset / 1024, data.Length / 1024);

								var readBytesToSend = (int)Math.Min(rangeTop - offset, 5 * 1024);
								// The stream is seeked before every 5 KB read, because offset can
								// be moved back by the server's Range reply; data must therefore
								// be seekable and must report Length.
								data.Seek(offset, SeekOrigin.Begin);
								readBytesToSend = data.Read(buf, 0, readBytesToSend);
								outputStream.Write(buf, 0, readBytesToSend);
								offset += readBytesToSend;

								Progress.Mgr.EndProgressIfCancelled();
							}
						}

						// process response to determine whether we need to send more..
						var response = request.GetResponse();
						// The server may answer with a Range header whose first number is the byte
						// it wants next; offset is reset to it, so rejected bytes are resent in
						// the next chunk.
						if (!string.IsNullOrEmpty(response.Headers["Range"]))
						{
							// we need to resend some packets...
							var newRange = int.Parse(response.Headers["Range"].Split('-')[0]);
							if (newRange != offset)
							{
								offset = newRange;
								Trace.TraceInformation("REST PostStreaming progress [{0}] ({1} ms): offset = {2}",
									sequenceID, watch.ElapsedMilliseconds, offset);
							}
						}

						// Success is decided only after the response, so a final chunk the server
						// asks to resend is not treated as done.
						if (offset >= data.Length)
						{
							Trace.TraceInformation("REST PostStreaming result   [{0}] ({1} ms): length = {2}",
								sequenceID, watch.ElapsedMilliseconds, offset);

							response.Dispose();
							return;
						}
						response.Dispose();
					}
					catch (WebException e)
					{
						error = e;
						Progress.Mgr.EndProgressIfCancelled();

						//On iis 7.0, at the end when all data is received, the connection is closed abruptly without
						//sending any responses back.
						//Hence checking for the protocol error and reporting server error to user.
						if (e.Status == WebExceptionStatus.ProtocolError)
						{
							Trace.TraceError("PostStreaming failed with {0}", e);
							transferProgress.Text = Localizer.Str("RESTClient_3", "Server error. Retrying...");

							retry = true;
							Thread.Sleep(2000);
						}
						else
						{
							Trace.TraceError("PostStreaming failed with {0}", e);
							transferProgress.Text = Localizer.Str("RESTClient_4", "Connection to server lost. Retrying...");

							retry = true;

							// Sleep for a bit to try and allow the network connection to recover
							Thread.Sleep(2000);
						}
					}
					catch (IOException e)
					{
						error = e;
						Progress.Mgr.EndProgressIfCancelled();

						Trace.TraceError("PostStreaming failed with {0}", e);
						transferProgress.Text = Localizer.Str("RESTClient_5", "Connection to server lost. Retrying...");

						retry = true;

						// Sleep for a bit to try and allow the network connection to recover
						Thread.Sleep(2000);
					}

					// errorCount only grows on failures, so a long upload of many good chunks
					// never reaches the retry limit.
					if (retry)
					{
						if (!RetryOnFaillure || ++errorCount > maxRetryAttempts)
							break;
					}
				}
				// Reached only by the break above; the last caught exception is kept as the inner
				// exception.
				throw new ConnectionLostException("Too many retry attempts during post", error);
			}
		}

		/// ------------------------------------------------------------------------------------
		private void PostStreamingInternalWithoutBatching(CgiCallOptions options, Stream data,
			string cgiCall, string method, params string[] queryvars)
		{
			var retryCount = 0;

			cgiCall += EncodeQuery(true, queryvars);

			Uri restUri = new Uri(baseUri + cgiCall);
			VerifyUri(restUri.AbsoluteUri);

			var sequenceID = sequenceCounter++;
			var watch = Stopwatch.StartNew();
			var traceCgiCall = GetSafeCgiCallForTrace(cgiCall, options.UnsafeTraceField);

			Trace.TraceInformation("REST Base Url: {0}", baseUri);

			Trace.TraceInformation("REST PostStreaming call     [{0}]: length = {1}, value = {2}",
				sequenceID, cgiCall.Length, traceCgiCall);

			// The whole stream is buffered in one array and sent as a single request, so its
			// length must fit in an int and in memory.
			var buf = new Byte[data.Length];

			Exception error = null;
			using (var transferProgress = Progress.Mgr.StartTask(0, (int)(data.Length / 1024)))
			{
				do
				{
					var request = GenericRequest.Create(restUri, false);
					request.KeepAlive = true;
					MonoDisableKeepAlive(request);
					SetAuthentication(request);
					request.UserAgent = ApplicationAgent;
					request.Method = method;
					request.ContentType = "application/octet-stream";
					AddHeaders(request, options.Headers);

					request.ContentLength = data.Length;

					try
					{
						using (var outputStream = request.GetRequestStream())
						{
							data.Seek(0, SeekOrigin.Begin);
							var readBytesToSend = data.Read(buf, 0, (int)data.Length);
							outputStream.Write(buf, 0, readBytesToSend);

							Progress.Mgr.EndProgressIfCancelled();
						}

						request.GetResponse().Dispose();
						// error is cleared on success, and that is what ends the do-while loop.
						error = null;
					}
					catch (WebException e)
					{
						error = e;

						Progress.Mgr.EndProgressIfCancelled();

						//On iis 7.0, at the end when all data is received, the connection is closed abruptly without
						//sending any responses back.
						//Hence checking for the protocol error and reporting server error to user.
						if (e.Status == WebExceptionStatus.ProtocolError)
						{
							Trace.TraceError("PostStreaming failed with {0}", e);
							transferProgress.Text = Localizer.Str("RESTClient_3", "Server error. Retrying...");
							Thread.Sleep(2000);
						}
						else
						{
							Trace.TraceError("PostStreaming failed with {0}", e);
							transferProgress.Text = Localizer.Str("RESTClient_4", "Connection to server lost. Retrying...");

							// Sleep for a bit to try and allow the network connection to recover
							Thread.Sleep(2000);
						}
					}
					catch (IOException e)
					{
						error = e;
						Progress.Mgr.EndProgressIfCancelled();

						Trace.TraceError("PostStreaming failed with {0}", e);
						transferProgress.Text = Localizer.Str("RESTClient_5", "Connection to server lost. Retrying...");

						Thread.Sleep(2000);
					}

					if (error != null)
					{
						if ((!RetryOnFaillure) ||
							(++retryCount > maxRetryAttempts))
						{
							// After the last allowed attempt, the exception is thrown inside the
							// loop, so the while condition is never reached with a stale error.
							throw new ConnectionLostException("Too many retry attempts during post", error);
						}
					}
				} while (error != null);
			}
		}

		/// ------------------------------------------------------------------------------------
		private void VerifyUri(string uri)
		{
			// if the uri is known to exist or is likely to exist then goahead
			if (InternetAccess.SafeAddress(uri))
				return;

			InternetAccess.VerifySafety();
		}

		private static IEnumerable<string> ConvertDictionaryToKeyThenValue(Dictionary<string, string> keyValuePairs)
		{
			// Order follows the dictionary's key enumeration, giving name, value, name, value as
			// EncodeQuery expects.
			foreach (var key in keyValuePairs.Keys)
			{
				yield return key;
				yield return keyValuePairs[key];
			}
		}

		private static string[] ConvertDictionaryToQueryVars(Dictionary<string, string> keyValuePairs)
		{
			return ConvertDictionaryToKeyThenValue(keyValuePairs).ToArray();
		}

		private string GetRandomString(int nLength)
		{
			// Boundary characters are letters and digits only, so they cannot clash with the
			// quoting or CRLF framing. rand.Next's upper bound is exclusive, so the final
			// character of the set is never chosen.
			const string sAllowedChars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXTZabcdefghiklmnopqrstuvwxyz";
			var r = "";
			// A new time-seeded Random is created per call, so two boundaries made in quick
			// succession can be identical.
			var rand = new Random();
			for (var i = 0; i < nLength; i++)
			{
				double x = rand.Next(0, sAllowedChars.Length - 1);
				r += sAllowedChars.Substring((int)(Math.Floor(x)), 1);
			}
			return r;
		}

        /// ------------------------------------------------------------------------------------
        private Queue GetQueue(IEnumerable<KeyValuePair<string, string>> args, IEnumerable<KeyValuePair<string, byte[]>> files, string sBoundaryString)
        {
            const string newline = "\r\n";
            var sBoundary = "--" + sBoundaryString;
            var sEncoding = new ASCIIEncoding();
            var utf8Encoder = new UTF8Encoding();

            // The boundary signifies data between parameter values. Enqueue the first one so
		    // that it will be inserted between name/parameter values.
		    var parts = new Queue();
		    // Null args or files are allowed and simply add no parts; the closing boundary is
		    // always written.
		    if (args != null)
		    {
		        foreach (var pair in args)
		        {
		            parts.Enqueue(
		                sEncoding.GetBytes(sBoundary + newline));
		            parts.Enqueue(sEncoding.GetBytes("Content-Type: text/plain; charset=\"utf-8\"" + newline));
		            parts.Enqueue(sEncoding.GetBytes("Content-Disposition: form-data; name=\"" + pair.Key +
		                                             "\"" + newline + newline));
		            parts.Enqueue(utf8Encoder.GetBytes(pair.Value));
		            parts.Enqueue(sEncoding.GetBytes(newline));
		        }
		    }

		    if (files != null)
		    {
		        // No key typically.
		        foreach (var pair in files)
		        {
		            parts.Enqueue(sEncoding.GetBytes(sBoundary + newline));
		            // The key is used as both the field name and the file name, and no
		            // Content-Type is sent for these parts.
		            parts.Enqueue(
		                sEncoding.GetBytes("Content-Disposition: form-data; name=\"" + pair.Key +
		                                   "\"; filename=\"" + pair.Key + "\"" + newline));
		            parts.Enqueue(
		                sEncoding.GetBytes("Content-Transfer-Encoding: binary" + newline));
		            parts.Enqueue(sEncoding.GetBytes(newline));
		            parts.Enqueue(pair.Value);
		            parts.Enqueue(sEncoding.GetBytes(newline));
		        }
		    }

		    // Post the final boundary delimiter by itself.
		    parts.Enqueue(sEncoding.GetBytes(sBoundary + "--"));
		    return parts;
		}

		/// ------------------------------------------------------------------------------------
		private string PostMultipartFormDataInternal(string method, string cgiCall, string contentType, Queue parts)
		{
			Uri restUri = new Uri(baseUri + cgiCall);
			VerifyUri(restUri.AbsoluteUri);

			var request = GenericRequest.Create(restUri, false);
			request.UserAgent = ApplicationAgent;
			SetAuthentication(request);


			request.Timeout = Timeout;
			MonoDisableKeepAlive(request);

			String sResponse = "";

			request.Method = method;
			if (request.ServicePoint != null)
			{
				// Turn off Expect100Continue.
				request.ServicePoint.Expect100Continue = false;
			}
			request.ContentType = contentType;

			// Determine data length
			int cb = 0;
			foreach (byte[] part in parts) { cb += part.Length; }

			var watch = Stopwatch.StartNew();
			try
			{
				if (request.SocksMode)
				{
					// Have to do this for SOCKS to work. Hopefully now they will pay the bounty.
					// But this also means we have to calc the FULL size of the data to avoid any hanging.
					byte[] data = new Byte[cb];
					int index = 0;
					foreach (byte[] part in parts)
					{
						part.CopyTo(data, index);
						index += part.Length;
					}
					request.PostData = data;
					request.GetRequestStream();
				}
				else
				{
					request.ContentLength = cb;
					using (Stream requestStream = request.GetRequestStream())
						foreach (byte[] part in parts)
							requestStream.Write(part, 0, part.Length);
				}

				using (var response = request.GetResponse())
				{
					if (response.StatusCode == HttpStatusCode.NoContent)
						return null;
					sResponse = response.GetResult();
					return sResponse;
				}
			}
			catch (WebException e)
			{
				if (e.Status == WebExceptionStatus.ProtocolError)
				{
					var httpWebException = HttpException.Create(e, request);
					Trace.TraceWarning("RESTClient.PostMultipartFormDataInternal exception = {0}", httpWebException.Message);
					throw httpWebException;
				}
				var errorMessage = e.Message;
				if (e.InnerException != null)
				{
					errorMessage += e.InnerException.Message;
				}

				throw new CannotConnectException(errorMessage, HttpStatusCode.BadRequest);
			}
			catch (IOException ex)
			{
				throw new ConnectionLostException(String.Format("IOException : {0}", ex.Message));
			}
			finally
			{
				Trace.TraceInformation("REST POST return ({0} ms): length = {1}, value = {2}",
									   watch.ElapsedMilliseconds, sResponse.Length, sResponse.Length <= 205 ? sResponse : sResponse.Substring(0, 100) + " ... " + sResponse.Substring(sResponse.Length - 100));
			}
		}
	}
}
