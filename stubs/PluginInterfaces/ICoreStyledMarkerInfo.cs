// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The essential style of a marker; null values are not set for the marker.
	/// </summary>
	public interface ICoreStyledMarkerInfo
	{
		/// <summary>The style's name.</summary>
		string Name { get; }

		/// <summary>The marker without the backslash.</summary>
		string Marker { get; }

		/// <summary>The font family.</summary>
		string FontFamily { get; }

		/// <summary>The font size in points.</summary>
		int? FontSize { get; }

		/// <summary>The font color.</summary>
		ArgbColor? ArgbColor { get; }

		/// <summary>Bold.</summary>
		bool? Bold { get; }

		/// <summary>Italic.</summary>
		bool? Italic { get; }

		/// <summary>Superscript.</summary>
		bool? Superscript { get; }

		/// <summary>Subscript.</summary>
		bool? Subscript { get; }

		/// <summary>Underline.</summary>
		bool? Underline { get; }

		/// <summary>Small capitals.</summary>
		bool? SmallCaps { get; }
	}
}
