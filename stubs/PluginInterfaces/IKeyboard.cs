// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A keyboard that can be activated.
	/// </summary>
	public interface IKeyboard : IEquatable<IKeyboard>
	{
		/// <summary>Activates the keyboard.</summary>
		void Activate();
	}
}
