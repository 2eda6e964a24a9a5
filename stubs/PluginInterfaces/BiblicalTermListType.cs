// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The biblical term lists.
	/// </summary>
	public enum BiblicalTermListType
	{
		/// <summary>The major terms.</summary>
		Major,
		/// <summary>All terms.</summary>
		All,
	}
}
