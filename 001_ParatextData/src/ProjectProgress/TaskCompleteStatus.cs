namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// How many of a set of tasks are complete.
	/// </summary>
	public enum TaskCompleteStatus
	{
		/// <summary>None of the tasks is complete.</summary>
		None,
		/// <summary>Some of the tasks are complete.</summary>
		Partial,
		/// <summary>All the tasks are complete.</summary>
		All
	}
}
