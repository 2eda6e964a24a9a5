/*
 * Feedback data for exceptions. The argument constructor fixes Type to Exception, while the
 * parameterless constructor leaves Type for the serializer to fill.
 */
namespace Paratext.Data.Feedback
{
	public class ParatextExceptionFeedbackData : FeedbackData
	{
		public ParatextExceptionFeedbackData() : base()
		{
		}

		public ParatextExceptionFeedbackData(string projectId, string subject, string description,
			string customerEmail, params FeedbackAttachment[] attachments)
			: base(projectId, subject, description, customerEmail, attachments)
		{
			Type = FeedbackType.Exception;
		}

		/// <remarks>public for Xml Serialization</remarks>
		public override FeedbackType Type { get; set; }
	}
}
