/*
 * A comment-thread filter that holds no state and rejects every thread: Accept returns false
 * whatever it is given. Clone simply makes a fresh instance, and Equals compares only the type, so
 * any two instances are equal.
 */
namespace Paratext.Data.ProjectComments.Filters
{
    public class UnfinishedFilter : ThreadFilter
    {
        public override Data.Filters.FilterComponent<Data.ProjectComments.CommentThread> Clone()
        {
            return new UnfinishedFilter();
        }

        public override int Priority
        {
            get { return 10000; }
        }

        public override bool Accept(Data.ProjectComments.CommentThread item)
        {
            return false;
        }

        public override string Description
        {
            get
            {
                return NetLoc.Localizer.Str("Unfinished");
            }
        }

        protected override bool Equals(Data.Filters.FilterComponent<Data.ProjectComments.CommentThread> other)
        {
            return (other is UnfinishedFilter);
        }
    }
}
