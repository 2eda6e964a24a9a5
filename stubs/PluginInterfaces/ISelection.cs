// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A selection in a window.
	/// </summary>
	public interface ISelection : IEquatable<ISelection>
	{
	}
}
