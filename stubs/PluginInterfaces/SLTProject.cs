// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The source language text projects.
	/// </summary>
	public enum SLTProject
	{
		/// <summary>Hebrew and Greek.</summary>
		Hebrew_Greek,
		/// <summary>Septuagint Greek.</summary>
		LXX_Greek,
		/// <summary>Syriac.</summary>
		Syriac,
	}
}
