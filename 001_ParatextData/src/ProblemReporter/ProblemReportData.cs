/*
 * Bundles a report's text, flags, contact email, product info and attachments, fixed once
 * constructed, for a tracker to send. The memento constructor maps UserEmail to CustomerEmail and
 * does not carry IsTraceFail or ReportProject.
 */
using Paratext.Data.ErrorReporting;

namespace Paratext.Data.ProblemReporter
{
	public sealed class ProblemReportData
	{
		public string Subject { get; }
		public string Description { get; }
		public bool ManualReport { get; }
		public bool KeepUserInformed { get; private set; }
		public string Details { get; }
		public string CustomerEmail { get; }
		public string ProductName { get; }
		public string ProductVersion { get; }
		public ProblemReportAttachment[] Attachments { get; }

		/// <summary>
		/// Delegates to the full constructor. The attachments array is stored as passed, and a call
		/// listing no attachments gets an empty array through params.
		/// </summary>
		public ProblemReportData(ProblemReportMemento mementoData, params ProblemReportAttachment[] attachments)
			: this(mementoData.Subject, mementoData.Description, mementoData.ManualReport,
				mementoData.KeepUserInformed, mementoData.Details,
				mementoData.UserEmail,
				mementoData.ProductName, mementoData.ProductVersion, attachments)
		{
		}

		public ProblemReportData(string subject, string description, bool manualReport,
			bool keepUserInformed, string details,
			string customerEmail, string productName, string productVersion, params ProblemReportAttachment[] attachments)
		{
			Subject = subject;
			Description = description;
			ManualReport = manualReport;
			KeepUserInformed = keepUserInformed;
			Details = details;
			CustomerEmail = customerEmail;
			ProductName = productName;
			ProductVersion = productVersion;
			Attachments = attachments;
		}
	}
}
