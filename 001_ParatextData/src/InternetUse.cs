namespace Paratext.Data
{
	/// <summary>
	/// How the program may use the Internet.
	/// </summary>
	public enum InternetUse
	{
		/// <summary>Servers are contacted directly or through the configured proxy.</summary>
		Enabled,

		/// <summary>Servers are contacted only through the configured proxy.</summary>
		ProxyOnly,

		/// <summary>No server on the Internet is contacted.</summary>
		Disabled
	}
}
