// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A marker's style as the host application supplies it.
	/// </summary>
	public interface IMarkerInfo : ICoreStyledMarkerInfo
	{
	}
}
