// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The standard versifications.
	/// </summary>
	public enum StandardScrVersType
	{
		/// <summary>Not known.</summary>
		Unknown = 0,
		/// <summary>Original languages.</summary>
		Original,
		/// <summary>Septuagint.</summary>
		Septuagint,
		/// <summary>Vulgate.</summary>
		Vulgate,
		/// <summary>English.</summary>
		English,
		/// <summary>Russian Protestant.</summary>
		RussianProtestant,
		/// <summary>Russian Orthodox.</summary>
		RussianOrthodox,
	}
}
