/*
 * Feedback about help content that also records whether the user wants to be kept informed. The
 * argument constructor accepts only the two help feedback types.
 */
using System;

namespace Paratext.Data.Feedback
{
	public class ParatextHelpFeedbackData : FeedbackData
	{
		public ParatextHelpFeedbackData()
		{
		}

		public ParatextHelpFeedbackData(string projectId, FeedbackType feedbackType,
			string subject, string description, string customerEmail, bool keepUserInformed,
			params FeedbackAttachment[] attachments)
			: base(projectId, subject, description, customerEmail, attachments)
		{
			// Any other type throws ArgumentException. The base constructor has already stored and
			// cleaned the text fields by then.
			if (feedbackType != FeedbackType.HelpContentProblem && feedbackType != FeedbackType.HelpContentPositive)
				throw new ArgumentException(
					"Expected FeedbackType to be HelpContentProblem or HelpContentSuggestion but was " + feedbackType);

			Type = feedbackType;
			KeepUserInformed = keepUserInformed;
		}

		/// <remarks>public for Xml Serialization</remarks>
		public override FeedbackType Type { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public bool KeepUserInformed { get; set; }
	}
}
