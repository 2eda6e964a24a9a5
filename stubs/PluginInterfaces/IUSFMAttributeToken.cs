// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The attributes of an opening marker.
	/// </summary>
	public interface IUSFMAttributeToken : IUSFMToken
	{
		/// <summary>The attributes.</summary>
		IEnumerable<IUSFMAttribute> Attributes { get; }
	}
}
