// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A project of the host application.
	/// </summary>
	public interface IParatextProject : IProject
	{
	}
}
