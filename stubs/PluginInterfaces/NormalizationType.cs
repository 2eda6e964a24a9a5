// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Unicode normalization of a project's text.
	/// </summary>
	public enum NormalizationType
	{
		/// <summary>Composed.</summary>
		Form_C,
		/// <summary>Decomposed.</summary>
		Form_D,
		/// <summary>Not known.</summary>
		Unknown,
	}
}
