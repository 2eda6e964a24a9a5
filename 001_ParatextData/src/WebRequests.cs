using System;
using System.Net;

namespace Paratext.Data
{
	/// <summary>
	/// Settings that apply to every web request the program makes.
	/// </summary>
	public static class WebRequests
	{
		/// <summary>
		/// Environment variable that points the trackers' fixed addresses at another server
		/// (e.g. "http://127.0.0.1:5000/"): its scheme, host and port replace theirs.
		/// </summary>
		private const string trackerBaseAddressVariable = "TRACKER_BASE_ADDRESS";

		/// <summary>
		/// Lets every HTTPS connection of the process use TLS 1.2 or 1.3.
		/// </summary>
		public static void SetAppWideSecurityProtocols()
		{
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
		}

		/// <summary>
		/// The address to contact for one of the trackers' fixed addresses: the address itself, or, when
		/// the TRACKER_BASE_ADDRESS environment variable is set, its path and query on the server that
		/// variable names.
		/// </summary>
		internal static string TrackerAddress(string fixedAddress)
		{
			var baseAddress = Environment.GetEnvironmentVariable(trackerBaseAddressVariable);
			if (string.IsNullOrEmpty(baseAddress))
				return fixedAddress;

			return new Uri(new Uri(baseAddress), new Uri(fixedAddress).PathAndQuery).AbsoluteUri;
		}
	}
}
