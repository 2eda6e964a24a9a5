using System;
using System.Net;

namespace Paratext.Data
{
	/// <summary>
	/// Whether and how the program may use the Internet, and the checks made before a server is contacted.
	/// </summary>
	public static class InternetAccess
	{
		/// <summary>
		/// The Internet setting as the application set it; <see cref="InternetAccessStatus.NotAttempted"/> until it does.
		/// </summary>
		public static InternetAccessStatus RawStatus { get; set; }

		/// <summary>
		/// How the Internet may be used. Until the application sets <see cref="RawStatus"/> the Internet is
		/// not used, so no server is contacted before the user has chosen.
		/// </summary>
		public static InternetUse Status
		{
			get
			{
				switch (RawStatus)
				{
					case InternetAccessStatus.Enabled:
						return InternetUse.Enabled;
					case InternetAccessStatus.ProxyOnly:
						return InternetUse.ProxyOnly;
					default:
						return InternetUse.Disabled;
				}
			}
		}

		/// <summary>
		/// The servers the program works with, as the application names them (shown in problem reports).
		/// </summary>
		public static string SelectedServers { get; set; }

		/// <summary>
		/// The proxy mode ("Http" or "Socks") given to <see cref="RESTClient.Setup"/>.
		/// </summary>
		public static string ProxyMode => RESTClient.ProxyMode;

		/// <summary>
		/// The proxy host given to <see cref="RESTClient.Setup"/>.
		/// </summary>
		public static string ProxyHost => RESTClient.ProxyHost;

		/// <summary>
		/// The proxy port given to <see cref="RESTClient.Setup"/>.
		/// </summary>
		public static int ProxyPort => RESTClient.ProxyPort;

		/// <summary>
		/// The proxy user name given to <see cref="RESTClient.Setup"/>.
		/// </summary>
		public static string ProxyUsername => RESTClient.ProxyUsername;

		/// <summary>
		/// The proxy password given to <see cref="RESTClient.Setup"/>.
		/// </summary>
		public static string ProxyPassword => RESTClient.ProxyPassword;

		/// <summary>
		/// True when the address (a URI, a host name or an IP address) may be contacted now: always when the
		/// Internet may be used, otherwise only when it names this machine.
		/// </summary>
		public static bool SafeAddress(string address)
		{
			if (Status != InternetUse.Disabled)
				return true;

			var host = Uri.TryCreate(address, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host) ?
				uri.Host : address;
			host = host.Trim('[', ']');
			return string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ||
				(IPAddress.TryParse(host, out var ip) && IPAddress.IsLoopback(ip));
		}

		/// <summary>
		/// Throws an InvalidOperationException when the Internet may not be used.
		/// </summary>
		public static void VerifySafety()
		{
			if (Status == InternetUse.Disabled)
				throw new InvalidOperationException("Internet use is disabled");
		}
	}
}
