/*
 * Contract for sending a problem report and naming the projects used for exception and manual
 * reports.
 */
namespace Paratext.Data.ProblemReporter
{
	public interface IOnlineTracker
	{
		ProblemReportResponse SendReport(ProblemReportData reportData, bool ignoreAttachmentFailures,
			string forcedProject);
		string ExceptionReportProject { get; }
		string ManualReportProject { get; }
	}
}
