// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Formats of a span of text.
	/// </summary>
	[Flags]
	public enum FormatFlags
	{
		/// <summary>Bold.</summary>
		Bold = 1,
		/// <summary>Italic.</summary>
		Italic = 2,
	}
}
