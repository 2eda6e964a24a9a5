// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Handles a change of the active window's reference or selection.
	/// </summary>
	public delegate void WindowSelectionChangedHandler(object sender, IParatextChildState activeWindow, IReadOnlyList<ISelection> selections);
}
