/*
 * Feedback about resource data that also records which resource is affected and whether the user
 * wants to be kept informed. Only the two resource feedback types are accepted by the argument
 * constructor. The parameterless constructor and setters serve XML serialization.
 */
using System;
using PtxUtils;

namespace Paratext.Data.Feedback
{
	public class ParatextResourceFeedbackData : FeedbackData
	{
		public ParatextResourceFeedbackData()
		{
		}

		public ParatextResourceFeedbackData(string projectId, FeedbackType feedbackType,
			AffectedResourceType affectedResource, string subject, string description, string customerEmail,
			bool keepUserInformed,
			params FeedbackAttachment[] attachments)
			: base(projectId, subject, description, customerEmail, attachments)
		{
			// Any other type throws ArgumentException after the base constructor has already run.
			if (feedbackType != FeedbackType.ResourceDataProblem && feedbackType != FeedbackType.ResourceDataPositive)
				throw new ArgumentException(
					"Expected FeedbackType to be ResourceDataProblem or ResourceDataSuggestion but was " +
					feedbackType);
			Type = feedbackType;
			// The affected resource and the keep-informed flag are stored only after the type
			// check passes.
			AffectedResource = affectedResource;
			KeepUserInformed = keepUserInformed;
		}
		/// <remarks>public for Xml Serialization</remarks>
		public override FeedbackType Type { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public bool KeepUserInformed { get; set; }

		/// <remarks>public for Xml Serialization</remarks>
		public AffectedResourceType AffectedResource { get; set; }
	}
}
