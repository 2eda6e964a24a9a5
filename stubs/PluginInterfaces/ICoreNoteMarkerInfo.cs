// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The essential style of a note marker.
	/// </summary>
	public interface ICoreNoteMarkerInfo : ICoreCharacterMarkerInfo
	{
	}
}
