// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The host application's biblical terms window.
	/// </summary>
	public interface IBiblicalTermsWindow
	{
	}
}
