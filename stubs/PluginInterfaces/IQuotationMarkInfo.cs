// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A language's quotation marks.
	/// </summary>
	public interface IQuotationMarkInfo
	{
		/// <summary>The primary levels, outermost first.</summary>
		IReadOnlyList<IQuotationMarkLevel> PrimaryLevels { get; }

		/// <summary>The alternate levels, outermost first.</summary>
		IReadOnlyList<IQuotationMarkLevel> AlternateLevels { get; }

		/// <summary>Whether the first level's closer closes all levels.</summary>
		bool FirstLevelCloserClosesAllLevels { get; }

		/// <summary>Whether a paragraph inside a quotation starts with a continuer.</summary>
		bool IsContinuerRequired(string inParagraphStyle, string previousParagraphStyle);
	}
}
