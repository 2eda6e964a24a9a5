using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Data.Filters;

namespace Paratext.Data.Repository.Filters
{
	/// <summary>
	/// Keeps the revisions that changed a file of one of the given kinds.
	/// </summary>
	public sealed class FileChangesFilter : FilterComponent<RevisionChangeInfo>
	{
		/// <summary>
		/// Creates the filter for the kinds of file whose changes are kept.
		/// </summary>
		public FileChangesFilter(IEnumerable<ProjectFileType> changes)
		{
			Changes = changes.ToList();
		}

		/// <summary>
		/// The kinds of file whose changes are kept.
		/// </summary>
		public IEnumerable<ProjectFileType> Changes { get; }

		/// <summary>
		/// Makes an independent copy of the filter.
		/// </summary>
		public override FilterComponent<RevisionChangeInfo> Clone() => new FileChangesFilter(Changes);

		/// <summary>
		/// Priority in applying filters (higher numbers used first).
		/// </summary>
		public override int Priority => 400;

		/// <summary>
		/// True when the revision changed a file of one of the kinds.
		/// </summary>
		public override bool Accept(RevisionChangeInfo item) => Changes.Any(item.HasChange);

		/// <summary>
		/// User-level description of this filter.
		/// </summary>
		public override string Description => string.Format(Localizer.Str("FileChangesFilter_1", "Changes to {0}"),
			string.Join(", ", Changes.Select(c => c.ToLocalizedString())));

		/// <summary>
		/// True when the other filter keeps the same kinds of file.
		/// </summary>
		protected override bool Equals(FilterComponent<RevisionChangeInfo> other) =>
			other is FileChangesFilter filter && filter.Changes.SequenceEqual(Changes);
	}
}
