// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The groups of windows that scroll together. (No member is named by this library.)
	/// </summary>
	public enum SyncReferenceGroup
	{
	}
}
