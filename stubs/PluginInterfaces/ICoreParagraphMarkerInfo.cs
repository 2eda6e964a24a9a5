// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The essential style of a paragraph marker.
	/// </summary>
	public interface ICoreParagraphMarkerInfo : ICoreStyledMarkerInfo
	{
		/// <summary>The justification.</summary>
		Justification? Justification { get; }

		/// <summary>The first line indent in points.</summary>
		float? FirstLineIndent { get; }

		/// <summary>The left margin in points.</summary>
		float? LeftMargin { get; }

		/// <summary>The right margin in points.</summary>
		float? RightMargin { get; }

		/// <summary>The space before in points.</summary>
		int? SpaceBefore { get; }

		/// <summary>The space after in points.</summary>
		int? SpaceAfter { get; }

		/// <summary>The distance between lines in points.</summary>
		float? LineSpacing { get; }
	}
}
