// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// The language of a project.
	/// </summary>
	public interface IProjectLanguage : ILanguage
	{
		/// <summary>A regular expression matching words.</summary>
		string WordMatchRegex { get; }

		/// <summary>Compares strings in this language.</summary>
		IComparer<string> StringComparer { get; }

		/// <summary>The language's quotation marks.</summary>
		IQuotationMarkInfo QuotationMarkInfo { get; }
	}
}
