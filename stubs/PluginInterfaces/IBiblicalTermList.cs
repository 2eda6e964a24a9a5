// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;
using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A list of biblical terms.
	/// </summary>
	public interface IBiblicalTermList : IEnumerable<IBiblicalTerm>, IEquatable<IBiblicalTermList>
	{
		/// <summary>Whether the list could be loaded.</summary>
		bool IsAvailable { get; }

		/// <summary>The list's localized name.</summary>
		string LocalizedName { get; }
	}
}
