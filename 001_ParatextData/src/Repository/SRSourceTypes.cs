namespace Paratext.Data.Repository
{
	/// <summary>
	/// The kinds of place projects are sent to and received from.
	/// </summary>
	public enum SRSourceTypes
	{
		/// <summary>A server on the internet.</summary>
		Internet,
		/// <summary>A removable drive.</summary>
		Drive,
		/// <summary>A folder (e.g. on the local network).</summary>
		Folder,
		/// <summary>A hub on the local network.</summary>
		ChorusHub
	}
}
