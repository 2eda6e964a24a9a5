/*
 * Sends problem reports to an issue tracker's REST interface, sharing one cookie container per
 * report so the login session carries through every later call. SendReport logs in, then creates
 * an issue in a project chosen by report kind or a forced override. It then asks for a Duplicate
 * link pointing at the new issue. A duplicate replaces the reported id and skips field updates;
 * its "Keep reporting" field decides whether attachments upload, and its "User message" field is
 * returned. Every request goes through the REST-call or upload method, which sets TLS 1.2 for the
 * call and restores the previous setting afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Paratext.Data.ErrorReporting;
using PtxUtils;

namespace Paratext.Data.ProblemReporter
{
	public sealed class YouTrackOnlineTracker : IOnlineTracker
	{
		/// <summary>
		/// Template for a regex that finds the first value element inside the field element whose
		/// name attribute equals the inserted name; the group "value" captures its text, and
		/// string.Format fills {0} with names such as "User message".
		/// </summary>
		private const string issueFieldValueFormatStr = @"<field [^<]*?name=""{0}"">.*?[ \n\r]*<value>(?<value>.+?)<\/value>.*?[ \n\r]*<\/field>";
		private const string passwordHash = "PASSWORD_HASH_PLACEHOLDER";
		private readonly string manualReportProjectId;
		private readonly string exceptionReportProjectId;

		public YouTrackOnlineTracker(string manualReportProjectId, string exceptionReportProjectId)
		{
			this.manualReportProjectId = manualReportProjectId;
			this.exceptionReportProjectId = exceptionReportProjectId;
		}

		public string ExceptionReportProject => exceptionReportProjectId;

		public string ManualReportProject => manualReportProjectId;

		/// <summary>
		/// Returns null when login fails, when issue creation yields no Location header, or when
		/// the field-update command answers with any text. Otherwise it returns the issue id, which
		/// may be the duplicate's, along with the user message. That message is empty for new
		/// issues. Upload exceptions are traced, then rethrown only when ignoreAttachmentErrors is
		/// false, which stops the remaining uploads.
		/// </summary>
		public ProblemReportResponse SendReport(ProblemReportData reportData, bool ignoreAttachmentErrors, string forcedProject = null)
		{
			// A fresh container per report holds the login cookie for the create, link, update and
			// upload calls that follow.
			var cookies = new CookieContainer();
			if (Login(cookies))
			{
				string issueId = CreateYouTrackIssue(reportData, cookies, forcedProject);
				if (issueId == null)
					return null;
				string duplicateIssueId = GetDuplicateIssueId(issueId, cookies);
				if (duplicateIssueId != null)
				{
					// This is a duplicate, so don't update custom fields
					issueId = duplicateIssueId;
				}
				else if (!UpdateIssueFields(issueId, reportData, cookies))
				{
					return null;
				}

				string userMessage = "";
				// For a new issue the condition short-circuits, so AllowReport is skipped and
				// attachments always upload. For a duplicate they upload only when its "Keep
				// reporting" field is true, but the user message it fills is returned either way.
				if (duplicateIssueId == null || AllowReport(issueId, cookies, out userMessage))
				{
					Trace.TraceInformation(reportData.ManualReport ?
						"Problem report sent: {0}" :
						"Exception reported as {0}", issueId);
					try
					{
						foreach (var attachment in reportData.Attachments)
						{
							var response = UploadYouTrackAttachment(attachment, issueId, cookies);
							// An upload counts as attached only when the response carries a
							// non-empty Location header; a null response is traced as a failure
							// too.
							if (string.IsNullOrEmpty(response?.Headers[HttpResponseHeader.Location]))
								Trace.TraceError("Failed to attach file to issue " + issueId);
						}
					}
					catch (Exception e)
					{
						Trace.TraceError("Failed to attach file to issue " + issueId);
						Trace.TraceError(e.ToString());
						if (!ignoreAttachmentErrors)
							throw;
					}
				}

				return new ProblemReportResponse(userMessage, issueId);
			}

			return null;
		}

		/// <summary>
		/// Fetches the issue as XML. The user message falls back to empty when its field is
		/// missing. Reporting is allowed only when "Keep reporting" reads "true" in any letter
		/// case; a missing field leaves the group empty and so returns false.
		/// </summary>
		private static bool AllowReport(string issueId, CookieContainer cookies, out string userMessage)
		{
			string issueInfoStr = ReadResponseStr(MakeYouTrackRestCall("issue/" + issueId, "GET", (byte[])null, null,
				cookies));
			Match matchUserMessage = findUserMessageValueRegex.Match(issueInfoStr);
			userMessage = matchUserMessage.Success ? matchUserMessage.Groups["value"].Value : "";
			Match match = findKeepReportingValueRegex.Match(issueInfoStr);
			return string.Equals(match.Groups["value"].Value, "true", StringComparison.OrdinalIgnoreCase);
		}

		static readonly Regex findUserMessageValueRegex = new Regex(string.Format(issueFieldValueFormatStr, "User message"), RegexOptions.Compiled);
		static readonly Regex findKeepReportingValueRegex = new Regex(string.Format(issueFieldValueFormatStr, "Keep reporting"), RegexOptions.Compiled);
		/// <summary>
		/// Matches Duplicate link elements whose attributes appear in the order typeName, target,
		/// source, capturing the target and source ids.
		/// </summary>
		static readonly Regex findDuplicateIssueRegex = new Regex("<issueLink .*?typeName=\"Duplicate\" .*?target=\"(?<target>.+?)\" .*?source=\"(?<source>.+?)\"\\/>", RegexOptions.Compiled);

		/// <summary>
		/// Lists the issue's links and returns the source of the first Duplicate link whose target
		/// is this issue. For issue "A-12", a link with target "A-12" and source "A-5" gives "A-5".
		/// With no match the result is null.
		/// </summary>
		private static string GetDuplicateIssueId(string issueId, CookieContainer cookies)
		{
			string duplicatesStr = ReadResponseStr(MakeYouTrackRestCall("issue/" + issueId + "/link", "GET", (byte[])null, null, cookies));
			foreach (Match match in findDuplicateIssueRegex.Matches(duplicatesStr))
			{
				if (match.Groups["target"].Value == issueId)
					return match.Groups["source"].Value;
			}
			return null;
		}

		private string CreateYouTrackIssue(ProblemReportData reportData,
			CookieContainer cookies, string forcedProject)
		{
			// A non-null forcedProject wins; otherwise manual reports go to the manual project and
			// exception reports to the exception project.
			var project = forcedProject ?? (reportData.ManualReport ? manualReportProjectId : exceptionReportProjectId);
			string projectQueryStr = RESTClient.EncodeQuery(true, "project", project);
			// Null subject or description is sent as an empty string in the form-encoded PUT body,
			// while the project goes in the request address.
			string queryStr = RESTClient.EncodeQuery(false, "summary", reportData.Subject ?? "",
				"description", reportData.Description ?? "");
			return GetIssueId(MakeYouTrackRestCall("issue" + projectQueryStr, "PUT",
				Encoding.UTF8.GetBytes(queryStr), "application/x-www-form-urlencoded", cookies));
		}

		private bool UpdateIssueFields(string issueId, ProblemReportData reportData,
			CookieContainer cookies)
		{
			string queryStr = RESTClient.EncodeQuery(false,
				"command", CreateFieldSetCommandStr(reportData));
			string response = ReadResponseStr(MakeYouTrackRestCall("issue/" + issueId + "/execute",
				"POST", queryStr, "application/x-www-form-urlencoded", cookies));
			// The execute call answers with an empty body on success; any text is treated as an
			// error message, traced, and reported as failure.
			if (!string.IsNullOrEmpty(response))
			{
				Trace.TraceError(response);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Takes the id as the text after the last slash of the Location header, so
		/// ".../issue/A-42" gives "A-42"; with no slash, LastIndexOf gives -1 and the whole header
		/// is returned.
		/// </summary>
		private static string GetIssueId(WebResponse response)
		{
			var locationHeader = response.Headers[HttpResponseHeader.Location];
			if (string.IsNullOrEmpty(locationHeader))
				return null;
			int pos = locationHeader.LastIndexOf('/');
			return locationHeader.Substring(pos + 1);
		}

		/// <summary>
		/// Joins space-prefixed command parts. Area is added only for manual reports that have
		/// details while the manual project id is "PTXS". A manual "PTXS" report with details
		/// "Notes" and no email gives " Area Notes tag Problem Report". An exception report with no
		/// email gives an empty command.
		/// </summary>
		private string CreateFieldSetCommandStr(ProblemReportData reportData)
		{
			var bldrCommand = new StringBuilder();

			if (reportData.ManualReport)
			{
				if (reportData.Details != null && manualReportProjectId == "PTXS")
					bldrCommand.Append(" Area ").Append(reportData.Details);
				bldrCommand.Append(" tag Problem Report");
			}

			if (!string.IsNullOrWhiteSpace(reportData.CustomerEmail))
			{
				// Quotes would end the quoted value and allow further commands
				string email = reportData.CustomerEmail.Replace("\"", "");

				// Note: Command to set additional email addresses
				bldrCommand.Append(" All related emails \"").Append(email).Append('\"');

				// Set as subscriber if user wants to stay informed
				if (reportData.KeepUserInformed)
					bldrCommand.Append(" Subscribers \"").Append(email).Append('\"');
			}

			return bldrCommand.ToString();
		}

		/// <summary>
		/// Succeeds only when the response body is exactly "&lt;login&gt;ok&lt;/login&gt;"; the
		/// session cookie lands in the container passed in.
		/// </summary>
		private static bool Login(CookieContainer cookies)
		{
			string queryStr = RESTClient.EncodeQuery(false,
				"login", "report_user",
				"password", StringUtils.DecryptStringFromBase64("", passwordHash));
			string response = ReadResponseStr(MakeYouTrackRestCall("user/login", "POST", queryStr,
				"application/x-www-form-urlencoded", cookies));
			return response == "<login>ok</login>";
		}

		/// <summary>
		/// Traces the body, then UTF-8 encodes it and delegates to the byte overload; any body
		/// containing "password" is traced only as "(password)".
		/// </summary>
		private static WebResponse MakeYouTrackRestCall(string cgiCall, string method,
			string bodyContents, string contentType, CookieContainer cookies)
		{
			// Don't trace the password.
			string traceStr = ((bodyContents ?? "(null)").Contains("password")) ? "(password)" : (bodyContents ?? "(null)");
			// Bodies of 205 or more characters are cut to their first and last 100 with " ... "
			// between, so a 300-character body traces as 205 characters.
			if (traceStr.Length >= 205)
				traceStr = traceStr.Substring(0, 100) + " ... " + traceStr.Substring(traceStr.Length - 100);
			Trace.TraceInformation("YouTrack REST Contents: " + traceStr);

			var bytes = bodyContents != null ? Encoding.UTF8.GetBytes(bodyContents) : null;
			return MakeYouTrackRestCall(cgiCall, method, bytes, contentType, cookies);
		}

		/// <summary>
		/// Sends one request expecting XML. A body, with its content type and length, is written
		/// only when bodyData is not null. The caller reads the returned response.
		/// </summary>
		private static WebResponse MakeYouTrackRestCall(string cgiCall, string method,
			byte[] bodyData, string contentType, CookieContainer cookies)
		{
			// Protect against future changes making an unncessary WebRequest
			InternetAccess.VerifySafety();

			const string prefix = @"https://issues.example/youtrack/rest/";
			// The process-wide protocol setting is saved and restored in finally, so TLS 1.2
			// applies only for this request, even when GetResponse throws.
			SecurityProtocolType oldProtocol = ServicePointManager.SecurityProtocol;
			try
			{
				// YouTrack requires SSL
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				Trace.TraceInformation("YouTrack REST Request: " + prefix + cgiCall);

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(WebRequests.TrackerAddress(prefix + cgiCall));
				request.CookieContainer = cookies;
				request.Accept = "application/xml";
				request.Method = method;
				if (bodyData != null)
				{
					request.ContentType = contentType;
					request.ContentLength = bodyData.Length;
					using (Stream ofstream = request.GetRequestStream())
						ofstream.Write(bodyData, 0, bodyData.Length);
				}

				return request.GetResponse();
			}
			finally
			{
				ServicePointManager.SecurityProtocol = oldProtocol;
			}
		}

		/// <summary>
		/// Posts one attachment as multipart/form-data. The body holds the boundary line, a part
		/// header using the attachment name as both field and file name, the raw bytes, then the
		/// closing boundary ending in "--". The name also goes in the query string.
		/// </summary>
		private static WebResponse UploadYouTrackAttachment(ProblemReportAttachment attachment,
			string issueId, CookieContainer cookies)
		{
			const string prefix = @"https://issues.example/youtrack/rest/";
			SecurityProtocolType oldProtocol = ServicePointManager.SecurityProtocol;
			try
			{
				// YouTrack requires SSL
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				// The boundary is the current tick count in hex, so it varies from one upload to
				// the next.
				string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
				byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

				Console.WriteLine(@"Uploading attachment " + attachment.Name);
				string queryStr = RESTClient.EncodeQuery(true, "name", attachment.Name);
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(WebRequests.TrackerAddress(prefix +
					"issue/" + issueId + "/attachment" + queryStr));
				request.CookieContainer = cookies;
				request.Accept = "application/xml";
				request.Method = "POST";
				// Allows 120000 milliseconds, two minutes, for the upload request.
				request.Timeout = 120000;
				request.ContentType = "multipart/form-data; boundary=" + boundary;

				using (Stream ofstream = request.GetRequestStream())
				{
					ofstream.Write(boundaryBytes, 0, boundaryBytes.Length);
					byte[] header = Encoding.UTF8.GetBytes("Content-Disposition: form-data; " +
						$"name=\"{attachment.Name}\"; filename=\"{attachment.Name}\"\r\n" +
						"Content-Transfer-Encoding: binary\r\n\r\n");
					ofstream.Write(header, 0, header.Length);

					ofstream.Write(attachment.Data, 0, attachment.Data.Length);

					byte[] trailer = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
					ofstream.Write(trailer, 0, trailer.Length);
				}

				return request.GetResponse();
			}
			finally
			{
				ServicePointManager.SecurityProtocol = oldProtocol;
			}
		}

		/// <summary>
		/// Reads the whole response body as text; disposing the reader closes the response stream.
		/// </summary>
		private static string ReadResponseStr(WebResponse response)
		{
			using (TextReader stream = new StreamReader(response.GetResponseStream()))
				return stream.ReadToEnd();
		}
	}
}
