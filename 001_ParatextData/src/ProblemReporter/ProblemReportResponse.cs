/*
 * Pairs a tracker's user-facing message with its case id; the constructor rejects null for either
 * but accepts empty strings.
 */
using System;

namespace Paratext.Data.ProblemReporter
{
	public sealed class ProblemReportResponse
	{
		public string Message { get; }
		public string CaseId { get; }

		public ProblemReportResponse(string message, string caseId)
		{
			if (message == null)
				throw new ArgumentNullException("message");
			if (caseId == null)
				throw new ArgumentNullException("caseId");

			Message = message;
			CaseId = caseId;
		}
	}
}
