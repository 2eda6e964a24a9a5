using Paratext.Data.Filters;
using Paratext.Data.ProjectComments;

namespace Paratext.Data.ProjectComments.Filters
{
	/// <summary>
	/// Base for comment-thread filters; the default Initialize has nothing to prepare.
	/// </summary>
	public abstract class ThreadFilter : FilterComponent<CommentThread>
	{
		/// <summary>
		/// Used to initialize the state of this filter. Should be called by the FilterList only.
		/// </summary>
		public virtual void Initialize()
		{

		}
	}
}
