// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// Kinds of book name.
	/// </summary>
	public enum BookNameType
	{
		/// <summary>Abbreviation.</summary>
		Abbreviation,
		/// <summary>Short name.</summary>
		ShortName,
		/// <summary>Long name.</summary>
		LongName,
	}
}
