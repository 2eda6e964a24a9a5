namespace Paratext.Data.RegistryServerAccess
{
	/// <summary>
	/// The product this library presents itself as to servers.
	/// </summary>
	public static class ApplicationProduct
	{
		/// <summary>
		/// The product version sent to servers (e.g. in the user agent "Paratext/&lt;version&gt;"): the
		/// version of this library.
		/// </summary>
		public static string DefaultVersion => typeof(ApplicationProduct).Assembly.GetName().Version.ToString();
	}
}
