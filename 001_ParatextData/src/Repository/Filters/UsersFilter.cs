using System.Collections.Generic;
using System.Linq;
using NetLoc;
using Paratext.Data.Filters;

namespace Paratext.Data.Repository.Filters
{
	/// <summary>
	/// Keeps the revisions committed by one of the given users.
	/// </summary>
	public sealed class UsersFilter : FilterComponent<RevisionChangeInfo>
	{
		/// <summary>
		/// Creates the filter for the users whose revisions are kept.
		/// </summary>
		public UsersFilter(IEnumerable<string> users)
		{
			Users = users.ToList();
		}

		/// <summary>
		/// The users whose revisions are kept.
		/// </summary>
		public IEnumerable<string> Users { get; }

		/// <summary>
		/// Makes an independent copy of the filter.
		/// </summary>
		public override FilterComponent<RevisionChangeInfo> Clone() => new UsersFilter(Users);

		/// <summary>
		/// Priority in applying filters (higher numbers used first).
		/// </summary>
		public override int Priority => 500;

		/// <summary>
		/// True when one of the users committed the revision.
		/// </summary>
		public override bool Accept(RevisionChangeInfo item) => Users.Contains(item.Revision.User);

		/// <summary>
		/// User-level description of this filter.
		/// </summary>
		public override string Description => string.Format(Localizer.Str("UsersFilter_1", "Changed by {0}"), string.Join(", ", Users));

		/// <summary>
		/// True when the other filter keeps the same users.
		/// </summary>
		protected override bool Equals(FilterComponent<RevisionChangeInfo> other) =>
			other is UsersFilter filter && filter.Users.SequenceEqual(Users);
	}
}
