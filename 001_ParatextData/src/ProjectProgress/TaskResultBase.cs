using System.Collections.Generic;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Provides various pieces of data that are common to all types of task quota/progress calculations.
	/// </summary>
	public abstract class TaskResultBase
	{
		/// <summary>
		/// The list of things to review for this task. This is updated when the task is calculated.
		/// </summary>
		protected readonly List<VerseRef> issueRefs = new List<VerseRef>();

		/// <summary />
		public TaskResultBase(TaskBase owningTask)
		{
			// The owning task is set once here; the setter is private.
			Task = owningTask;
		}

		/// <summary> The task that these tasks belong to.</summary>
		public TaskBase Task { get; private set; }

		/// <summary>
		/// Provides a human readable string describing this task (e.g., 'Number of Translation Questions',
		/// 'Verbatim Readings').
		/// </summary>
		public abstract string Description { get; }

		/// <summary>The number of things that the user needs to review.</summary>
		public int IssueCount => issueRefs.Count;

		/// <summary>Each issue ref is the first ref where the issue occurs.</summary>
		public IEnumerable<VerseRef> IssueRefs => issueRefs.Count > 0 ? issueRefs : null;
	}
}
