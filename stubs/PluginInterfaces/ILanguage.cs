// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A language with its font.
	/// </summary>
	public interface ILanguage : IEquatable<ILanguage>
	{
		/// <summary>The language identifier.</summary>
		string Id { get; }

		/// <summary>The language's font.</summary>
		IFont Font { get; }

		/// <summary>Whether the language is written right to left.</summary>
		bool IsRtoL { get; }
	}
}
