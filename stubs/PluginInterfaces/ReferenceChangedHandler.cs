// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Handles a change of the active reference.
	/// </summary>
	public delegate void ReferenceChangedHandler(object sender, IVerseRef newReference, SyncReferenceGroup group);
}
