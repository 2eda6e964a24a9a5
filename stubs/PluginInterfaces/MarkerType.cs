// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The kinds of USFM marker.
	/// </summary>
	public enum MarkerType
	{
		/// <summary>Book marker.</summary>
		Book,
		/// <summary>Chapter marker.</summary>
		Chapter,
		/// <summary>Verse marker.</summary>
		Verse,
		/// <summary>Paragraph marker.</summary>
		Paragraph,
		/// <summary>Character marker.</summary>
		Character,
		/// <summary>Note marker.</summary>
		Note,
		/// <summary>End marker.</summary>
		End,
		/// <summary>Milestone marker.</summary>
		Milestone,
		/// <summary>Milestone end marker.</summary>
		MilestoneEnd,
		/// <summary>Unknown marker.</summary>
		Unknown,
	}
}
