// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A plug-in's object; its identity keys the plug-in's data, log lines and locks.
	/// </summary>
	public interface IPluginObject
	{
	}
}
