using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Paratext.Data;
using Paratext.Data.Feedback;
using TrackerServer;
using Xunit;

namespace Tests.Network
{
	[Collection("Network")]
	public class FeedbackTests
	{
		private readonly NetworkFixture fixture;
		private readonly StandInServer server;

		public FeedbackTests(NetworkFixture fixture)
		{
			this.fixture = fixture;
			server = fixture.Server;
			// xUnit creates the class anew for each test, so every test starts with these tracker
			// details.
			FeedbackManager.Initialize(new TestTrackerDetails());
		}

		[Fact]
		public void ExceptionReportIsSentAndItsRepeatCountedOnTheOriginal()
		{
			string announced = null;
			Action<string> listen = caseId => announced = caseId;
			// The event is static, so the handler is removed in finally to keep it out of other
			// tests.
			FeedbackManager.ProvideCaseNumber += listen;
			try
			{
				var first = FeedbackManager.SendReportToTracker(ExceptionReport(), false);
				var original = server.FindIssue(first.CaseId);
				// A message set on the original issue is returned to whoever reports the same
				// problem again.
				original.Fields["User message"] = "Fixed in the next update";
				var second = FeedbackManager.SendReportToTracker(ExceptionReport(), false);

				Assert.Equal(first.CaseId, announced);
				Assert.Equal("PTXS", original.Project);
				Assert.Equal("Exception report", original.Description);
				// The repeat is filed as a duplicate; its log goes to the original, named with the count.
				Assert.Equal(first.CaseId, second.CaseId);
				Assert.Equal("Fixed in the next update", second.Message);
				Assert.Equal("2", original.Fields["Occurrence count"]);
				// The repeat's log is attached to the original under a name with the occurrence
				// count.
				Assert.Equal(new[] { "trace.log", "trace2.log" }, original.Attachments.Select(a => a.Key));
				Assert.Equal("at Main()", Encoding.UTF8.GetString(original.Attachments[1].Value));
			}
			finally
			{
				FeedbackManager.ProvideCaseNumber -= listen;
			}
		}

		[Fact]
		public void SupportRequestIsSentWithAttachment()
		{
			var screenshot = new byte[] { 137, 80, 78, 71, 0, 255 };
			var request = new ParatextSupportFeedbackData("PTX", FeedbackType.BugReport, "Cannot print Genesis",
				"The print dialog closes at once.", "ann@example.org", "Printing", true,
				new FeedbackAttachment("screen.png", screenshot));

			var response = FeedbackManager.SendReportToTracker(request, false);

			var issue = server.FindIssue(response.CaseId);
			// The case id takes the request's own project, PTX, not PTXS from the tracker details.
			Assert.StartsWith("PTX-", response.CaseId);
			Assert.Equal("Cannot print Genesis", issue.Summary);
			Assert.Equal("The print dialog closes at once.", issue.Description);
			Assert.Equal("screen.png", issue.Attachments.Single().Key);
			Assert.Equal(screenshot, issue.Attachments.Single().Value);
		}

		[Fact]
		public void UnsentReportIsKeptForManualSendingOrQueuedAndSentLater()
		{
			var manualDir = Path.Combine(fixture.Folder, "manual");
			Directory.CreateDirectory(manualDir);
			// Manual reports are written to the test folder; the variable is cleared in finally.
			Environment.SetEnvironmentVariable("MANUAL_PROBLEM_REPORT_DIR", manualDir);
			try
			{
				// With Internet use disabled nothing is sent: the report is written out for e-mail.
				InternetAccess.RawStatus = InternetAccessStatus.Disabled;
				var report = new ParatextExceptionFeedbackData("PTXS", "Queued crash", "Exception report", "ann@example.org");
				Assert.Throws<InvalidOperationException>(() => FeedbackManager.SendReportToTracker(report, true));
				FeedbackManager.RequestManualSend(null, Zip("a.zip"), report, "PT");
				// The report is a base64 block, with a header naming mode 666 and the zip file,
				// ended by "====". The 0 in the names counts reports.
				var lines = File.ReadAllLines(Path.Combine(manualDir, "PT Problem Report0.p8pr"));
				Assert.Equal(new[] { "begin-base64 666 PTProblemReport0.zip", Convert.ToBase64String(new byte[] { 80, 75, 5, 6 }), "====" }, lines);

				// With Internet use enabled a report that could not be sent is queued, then sent from the queue.
				InternetAccess.RawStatus = InternetAccessStatus.Enabled;
				FeedbackManager.RequestManualSend(null, Zip("b.zip"), report, "PT");
				FeedbackManager.SendQueuedProblemReports();

				TrackerIssue issue = null;
				// Queued reports are sent in the background, so the test polls up to 100 times at
				// 100 ms (10 s) until the issue has its attachment.
				for (var wait = 0; wait < 100 && (issue == null || issue.Attachments.Count == 0); wait++)
				{
					Thread.Sleep(100);
					issue = server.Issues.FirstOrDefault(i => i.Summary == "Queued crash");
				}
				Assert.NotNull(issue);
				Assert.Equal("ProblemReport.zip", issue.Attachments.Single().Key);
				Assert.Equal(new byte[] { 80, 75, 5, 6 }, issue.Attachments.Single().Value);
			}
			finally
			{
				// RawStatus is static, so Internet use is always switched back on for later tests.
				InternetAccess.RawStatus = InternetAccessStatus.Enabled;
				Environment.SetEnvironmentVariable("MANUAL_PROBLEM_REPORT_DIR", null);
			}
		}

		private static ParatextExceptionFeedbackData ExceptionReport()
		{
			return new ParatextExceptionFeedbackData("PTXS", "NullReferenceException in ScrText.GetText",
				"Exception report", "ann@example.org", new FeedbackAttachment("trace.log", Encoding.UTF8.GetBytes("at Main()")));
		}

		private string Zip(string name)
		{
			var path = Path.Combine(fixture.Folder, name);
			File.WriteAllBytes(path, new byte[] { 80, 75, 5, 6 });
			return path;
		}

		/// <summary>
		/// Every feedback type goes to PTXS, and no fields are set by command.
		/// </summary>
		private sealed class TestTrackerDetails : TrackerDetailsManager
		{
			public override string ProjectIdForFeedbackType(FeedbackType type) => "PTXS";

			public override string CreateFieldSetCommandStr(FeedbackData data) => "";

			public override FeedbackData CreateFeedbackDataFromLegacyMemento(FeedbackMemento memento) =>
				new ParatextExceptionFeedbackData("PTXS", memento.Subject, memento.Description, memento.UserEmail);

			public override string SupportEmailAddress => "support@example.org";
		}
	}
}
