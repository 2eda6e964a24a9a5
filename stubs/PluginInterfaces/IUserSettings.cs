// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Settings the host application keeps for plug-ins.
	/// </summary>
	public interface IUserSettings
	{
	}
}
