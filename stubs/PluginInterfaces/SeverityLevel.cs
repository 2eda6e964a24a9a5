// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Severity of a reported item.
	/// </summary>
	public enum SeverityLevel
	{
		/// <summary>Information.</summary>
		Information,
		/// <summary>Warning.</summary>
		Warning,
		/// <summary>Error.</summary>
		Error,
	}
}
