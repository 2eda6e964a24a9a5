using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Paratext.Data.ErrorReporting;
using Paratext.Data.Feedback;
using Paratext.Data.ProblemReporter;
using Paratext.Data.Users;
using TrackerServer;
using Xunit;

namespace Tests.Network
{
	[Collection("Network")]
	public class ProblemReportTests
	{
		private readonly StandInServer server;

		public ProblemReportTests(NetworkFixture fixture)
		{
			server = fixture.Server;
		}

		[Fact]
		public void LegacyTrackerFilesReportWithFieldsAndAttachment()
		{
			var report = new ProblemReportData("Cannot open project", "Steps: open TPJ.", true, true, "Projects",
				"ann@example.org", "Paratext", "9.9", new ProblemReportAttachment("settings.xml", Encoding.UTF8.GetBytes("<Settings/>")));

			var response = new YouTrackOnlineTracker("PTXS", "PTX").SendReport(report, false);

			var issue = server.FindIssue(response.CaseId);
			Assert.Equal("PTXS", issue.Project);
			Assert.Equal("Steps: open TPJ.", issue.Description);
			Assert.Equal("Projects", issue.Fields["Area"]);
			Assert.Equal(new[] { "Problem Report" }, issue.Tags);
			Assert.Equal("ann@example.org", issue.Fields["All related emails"]);
			Assert.Equal("ann@example.org", issue.Fields["Subscribers"]);
			Assert.Equal("settings.xml", issue.Attachments.Single().Key);
			Assert.Equal("<Settings/>", Encoding.UTF8.GetString(issue.Attachments.Single().Value));
		}

		[Fact]
		public void DetailsTextDescribesUserMachineAndChoices()
		{
			var extra = new ExtraDetailsEventArgs();
			extra.AddDetails("Open projects: TPJ");

			var details = new TestDetailsCreator().DetailsStringBuilder("Printing", true, "helper@example.org",
				FeedbackType.BugReport).Append(extra).ToString();

			var lines = details.Split("\r\n").Select(l => l.Trim()).ToList();
			Assert.Equal("Product: Test 1.0", lines[0]);
			Assert.Contains("Feedback Type: BugReport", lines);
			Assert.Contains("RegUser: " + RegistrationInfo.DefaultUser.Name, lines);
			Assert.Contains("Email: " + RegistrationInfo.DefaultUser.EmailAddress + ", helper@example.org", lines);
			Assert.Contains("Keep Informed: True", lines);
			Assert.Contains("Area: Printing", lines);
			Assert.Contains("Platform: test", lines);
			Assert.Contains("Internet Access: Enabled", lines);
			Assert.Contains("Open projects: TPJ", lines);
		}

		[Fact]
		public void ErrorReporterHandsExceptionToSubclassUnlessHandled()
		{
			var reporter = new TestErrorReporter();
			var attachment = new ProblemReportAttachment("log.txt", new byte[] { 1 });

			reporter.ReportException(new InvalidOperationException("Lost"), attachment);
			reporter.ReportException(new ApplicationException("Outer", new TimeoutException("Handled")));

			var reported = reporter.Reported.Single();
			Assert.Equal("Lost", reported.Item1.Message);
			Assert.Equal(RegistrationInfo.EmailAddress, reported.Item2);
			Assert.Same(attachment, reported.Item3.Single());
		}

		private sealed class TestDetailsCreator : ProblemReportDetailsCreator
		{
			protected override void AppendDotNetVersion(StringBuilder sb) => sb.Append("      .NET: ").Append(Environment.Version).Append("\r\n");

			protected override void AppendProductDetails(StringBuilder sb) => sb.Append("      Product: Test 1.0\r\n");

			protected override void AppendPlatformDetails(StringBuilder sb) => sb.Append("      Platform: test\r\n");
		}

		private sealed class TestErrorReporter : ErrorReporter
		{
			public readonly List<Tuple<Exception, string, ProblemReportAttachment[]>> Reported =
				new List<Tuple<Exception, string, ProblemReportAttachment[]>>();

			protected override bool HandleException(Exception exception, Exception baseException) =>
				exception is TimeoutException || base.HandleException(exception, baseException);

			protected override void ReportException(Exception exception, string usersEmail, ProblemReportAttachment[] attachments) =>
				Reported.Add(Tuple.Create(exception, usersEmail, attachments));
		}
	}
}
