// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The state of one of the host application's windows.
	/// </summary>
	public interface IParatextChildState
	{
		/// <summary>The window's selections.</summary>
		IReadOnlyList<ISelection> Selections { get; }
	}
}
