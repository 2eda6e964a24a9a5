// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Paragraph justifications.
	/// </summary>
	public enum Justification
	{
		/// <summary>Left.</summary>
		Left,
		/// <summary>Centered.</summary>
		Center,
		/// <summary>Right.</summary>
		Right,
		/// <summary>Both sides.</summary>
		Both,
	}
}
