using System;
using NetLoc;
using Paratext.Data.Filters;

namespace Paratext.Data.Repository.Filters
{
	/// <summary>
	/// Keeps the revisions whose comment contains a text (case ignored).
	/// </summary>
	public sealed class TextFilter : FilterComponent<RevisionChangeInfo>
	{
		/// <summary>
		/// Creates the filter for the text to find.
		/// </summary>
		public TextFilter(string searchText)
		{
			SearchText = searchText;
		}

		/// <summary>
		/// The text a revision's comment must contain.
		/// </summary>
		public string SearchText { get; }

		/// <summary>
		/// Makes an independent copy of the filter.
		/// </summary>
		public override FilterComponent<RevisionChangeInfo> Clone() => new TextFilter(SearchText);

		/// <summary>
		/// Priority in applying filters (higher numbers used first).
		/// </summary>
		public override int Priority => 100;

		/// <summary>
		/// True when the revision's comment contains the text.
		/// </summary>
		public override bool Accept(RevisionChangeInfo item)
		{
			string comment = RevisionSummary.Parse(item.Revision.Description).Comment ?? "";
			return comment.IndexOf(SearchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
		}

		/// <summary>
		/// User-level description of this filter.
		/// </summary>
		public override string Description => string.Format(Localizer.Str("TextFilter_1", "Comment contains \"{0}\""), SearchText);

		/// <summary>
		/// True when the other filter looks for the same text.
		/// </summary>
		protected override bool Equals(FilterComponent<RevisionChangeInfo> other) =>
			other is TextFilter filter && filter.SearchText == SearchText;
	}
}
