// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The essential style of a character marker.
	/// </summary>
	public interface ICoreCharacterMarkerInfo : ICoreStyledMarkerInfo
	{
		/// <summary>The end marker without the backslash.</summary>
		string EndMarker { get; }
	}
}
