// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// USFM text.
	/// </summary>
	public interface IUSFMTextToken : IUSFMToken
	{
		/// <summary>The text.</summary>
		string Text { get; }
	}
}
