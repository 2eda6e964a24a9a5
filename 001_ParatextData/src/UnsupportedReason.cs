namespace Paratext.Data
{
	/// <summary>
	/// Why a project cannot be loaded.
	/// </summary>
	public enum UnsupportedReason
	{
		/// <summary>No reason given.</summary>
		Unspecified,
		/// <summary>The project's files are damaged.</summary>
		Corrupted,
		/// <summary>The project is supported: nothing keeps it from loading.</summary>
		Supported
	}
}
