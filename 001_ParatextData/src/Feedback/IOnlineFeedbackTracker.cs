namespace Paratext.Data.Feedback
{
	/// <summary>
	/// An issue tracker that feedback reports are sent to.
	/// </summary>
	public interface IOnlineFeedbackTracker
	{
		/// <summary>
		/// Sends the report with its attachments; returns the tracker's answer, or null when it was not sent.
		/// </summary>
		FeedbackTrackerResponse SendReport(FeedbackData reportData, bool ignoreAttachmentErrors);
	}
}
