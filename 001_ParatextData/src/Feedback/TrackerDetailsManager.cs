using NetLoc;

namespace Paratext.Data.Feedback
{
	public abstract class TrackerDetailsManager
	{
		/// <summary>
		/// Gets the project ID to use for the specified feedback type.
		/// </summary>
		public abstract string ProjectIdForFeedbackType(FeedbackType type);

		/// <summary>
		/// Creates the fields to populate on the created feedback task.
		/// </summary>
		/// <returns>A string composed of field assignments in the form "{FieldName}+={Value} " separated
		/// by spaces.</returns>
		public abstract string CreateFieldSetCommandStr(FeedbackData data);

		/// <summary>
		/// Create new feedback data from legacy memento
		/// </summary>
		/// <param name="memento"></param>
		/// <returns></returns>
		public abstract FeedbackData CreateFeedbackDataFromLegacyMemento(FeedbackMemento memento);

		public virtual IOnlineFeedbackTracker CreateTracker()
		{
			return new YouTrackOnlineFeedbackTracker(this);
		}

		public abstract string SupportEmailAddress { get; }
	}
}
