using Paratext.Data.Filters;

namespace Paratext.Data.Repository.Filters
{
    /// <summary>
    /// Filter to select revisions relevant to a user
    /// </summary>
    public sealed class RelevantRevisionsFilter : FilterComponent<RevisionChangeInfo>
    {
        /// <summary>
        /// Makes a copy of this object that contains all the data of this, but that is
        /// a completely independent object.
        /// </summary>
        public override FilterComponent<RevisionChangeInfo> Clone() => new RelevantRevisionsFilter();

        /// <summary>
        /// Priority in applying filters (higher numbers used first)
        /// </summary>
        public override int Priority => 1000;

        /// <summary>
        /// Abstract method needs to be implemented to test whether an item should be allowed
        /// to pass the filter (true) or is rejected.
        /// </summary>
        public override bool Accept(RevisionChangeInfo item) => !item.IsMerge;

        /// <summary>
        /// User-level description of this option
        /// </summary>
        public override string Description => "";

        /// <summary>
        /// Returns true if this filter component is equal to the other. If two filters for the same
        /// attribute are both set to equivalent values they should be equal. This is so when applying
        /// configuration settings, the system can tell that nothing has changed and avoid unnecessary
        /// effort.
        /// </summary>
        protected override bool Equals(FilterComponent<RevisionChangeInfo> other) =>
            other is RelevantRevisionsFilter;
    }
}
