// Stand-in for the lexical contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.LexicalContracts
{
	/// <summary>
	/// An analysis of a word with its identifier and glosses.
	/// </summary>
	public interface WordAnalysisV2 : WordAnalysis
	{
		/// <summary>The analysis's identifier; null if none.</summary>
		string Id { get; }

		/// <summary>The glosses of the whole analysis.</summary>
		IEnumerable<LanguageText> Glosses { get; }
	}
}
