// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A term's renderings in a project.
	/// </summary>
	public interface IBiblicalTermRenderings
	{
		/// <summary>The term's lemma.</summary>
		string TermLemma { get; }

		/// <summary>Whether the renderings are guessed.</summary>
		bool IsGuess { get; }

		/// <summary>The renderings.</summary>
		IReadOnlyList<string> Renderings { get; }
	}
}
