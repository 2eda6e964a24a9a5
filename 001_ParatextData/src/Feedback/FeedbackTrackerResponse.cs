using System;

namespace Paratext.Data.Feedback
{
	/// <summary>
	/// A synchronous response received from the service FeedbackData was sent to.
	/// </summary>
	public sealed class FeedbackTrackerResponse
	{
		public string Message { get; } //message to display to user

		public string CaseId { get; } //case number or identifier returned from the tracker

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Message to be displayed to the user</param>
		/// <param name="caseId">Case number identifier for the error</param>
		public FeedbackTrackerResponse(string message, string caseId)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));
			if (caseId == null)
				throw new ArgumentNullException(nameof(caseId));
			Message = message;
			CaseId = caseId;
		}
	}
}
