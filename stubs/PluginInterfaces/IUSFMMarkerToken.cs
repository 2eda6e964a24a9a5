// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A USFM marker.
	/// </summary>
	public interface IUSFMMarkerToken : IUSFMToken
	{
		/// <summary>The kind of marker.</summary>
		MarkerType Type { get; }

		/// <summary>The marker without the backslash.</summary>
		string Marker { get; }

		/// <summary>The marker's attributes.</summary>
		IEnumerable<IUSFMAttribute> Attributes { get; }

		/// <summary>The data attached to the marker; null if none.</summary>
		string Data { get; }

		/// <summary>The end marker; null for a paragraph marker.</summary>
		string EndMarker { get; }
	}
}
