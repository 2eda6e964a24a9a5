/*
 * Support feedback (bug report, feature request or positive feedback) with an area string and a
 * keep-informed flag. The internal parameterless constructor leaves every property for
 * deserialization to fill.
 */
using System;

namespace Paratext.Data.Feedback
{
	public class ParatextSupportFeedbackData : FeedbackData
	{
		internal ParatextSupportFeedbackData()
		{
		}

		public ParatextSupportFeedbackData(string projectId, FeedbackType feedbackType,
			string subject, string description, string customerEmail, string area, bool keepUserInformed,
			params FeedbackAttachment[] attachments)
			: base(projectId, subject, description, customerEmail, attachments)
		{
			// Exactly three types pass this check; any other type throws ArgumentException before
			// Type, Area or KeepUserInformed is set.
			if (feedbackType != FeedbackType.BugReport && feedbackType != FeedbackType.FeatureRequest &&
			    feedbackType != FeedbackType.PositiveFeedback)
				throw new ArgumentException(
					"Expected FeedbackType to be BugReport or FeatureRequest but was " + feedbackType);

			Type = feedbackType;
			Area = area;
			KeepUserInformed = keepUserInformed;
		}

		/// <remarks>public for Xml Serialization</remarks>
		public override FeedbackType Type { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public string Area { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public bool KeepUserInformed { get; set; }
	}
}
