// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Kinds of project data.
	/// </summary>
	public enum DataType
	{
		/// <summary>Spelling.</summary>
		Spelling,
		/// <summary>Biblical term renderings.</summary>
		Renderings,
		/// <summary>The biblical terms list.</summary>
		BiblicalTermsList,
		/// <summary>Passages summary.</summary>
		PassagesSummary,
		/// <summary>Translation progress.</summary>
		TranslatedProgress,
	}
}
