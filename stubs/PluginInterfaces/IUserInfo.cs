// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The user of the host application; equal to a user name that matches.
	/// </summary>
	public interface IUserInfo : IEquatable<string>
	{
		/// <summary>The user's name.</summary>
		string Name { get; }
	}
}
