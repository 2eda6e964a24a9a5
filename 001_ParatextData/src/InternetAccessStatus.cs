namespace Paratext.Data
{
	/// <summary>
	/// The Internet setting as the application last set it, including the state before any was set.
	/// </summary>
	public enum InternetAccessStatus
	{
		/// <summary>The application has not set the Internet use yet; the Internet is then not used.</summary>
		NotAttempted,

		/// <summary>Internet use is allowed.</summary>
		Enabled,

		/// <summary>Internet use is allowed through the proxy only.</summary>
		ProxyOnly,

		/// <summary>Internet use is switched off.</summary>
		Disabled
	}
}
