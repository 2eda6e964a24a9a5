// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// An attribute of an opening marker.
	/// </summary>
	public interface IUSFMAttribute
	{
		/// <summary>The attribute's name.</summary>
		string Name { get; }

		/// <summary>The attribute's value.</summary>
		string Value { get; }

		/// <summary>The attribute's offset in the marker.</summary>
		int Offset { get; }
	}
}
