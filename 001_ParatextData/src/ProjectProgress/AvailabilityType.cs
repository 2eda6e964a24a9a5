namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// When a task may be started.
	/// </summary>
	public enum AvailabilityType
	{
		/// <summary>At any time.</summary>
		Always,
		/// <summary>When the previous task is complete for the chapter.</summary>
		AfterPreviousTaskForChapter,
		/// <summary>When the previous task is complete for the book.</summary>
		AfterPreviousTaskForBook,
		/// <summary>When the prerequisite stage is complete for the book.</summary>
		WhenStageIsComplete,
		/// <summary>When the prerequisite stage is complete for each chapter of the book.</summary>
		WhenStageIsCompleteByChapter
	}

	/// <summary>
	/// Extension methods for <see cref="AvailabilityType"/>.
	/// </summary>
	public static class AvailabilityTypeExtensions
	{
		/// <summary>
		/// True when the task waits for another stage (its prerequisite stage).
		/// </summary>
		public static bool DependsOnStage(this AvailabilityType availability)
		{
			return availability == AvailabilityType.WhenStageIsComplete ||
				availability == AvailabilityType.WhenStageIsCompleteByChapter;
		}
	}
}
