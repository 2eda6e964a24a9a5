// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System.Collections.Generic;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A paragraph of a comment's content.
	/// </summary>
	public sealed class CommentParagraph
	{
		/// <summary>Creates a paragraph.</summary>
		public CommentParagraph(params FormattedString[] spans)
		{
			Spans = spans;
		}

		/// <summary>The paragraph's spans.</summary>
		public IReadOnlyList<FormattedString> Spans { get; }
	}
}
