// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A biblical term.
	/// </summary>
	public interface IBiblicalTerm
	{
		/// <summary>The term's lemma.</summary>
		string Lemma { get; }

		/// <summary>Where the term occurs.</summary>
		IReadOnlyList<IVerseRef> Occurrences { get; }

		/// <summary>The term's gloss in a locale (the current one if null).</summary>
		string Gloss(string locale = null);
	}
}
