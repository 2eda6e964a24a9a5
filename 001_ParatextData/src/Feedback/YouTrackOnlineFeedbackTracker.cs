/*
 * Sends a feedback report to a YouTrack server over its REST API. SendReport creates an issue in
 * the project mapped from the report's ProjectId and re-reads it to find an inward "Duplicate"
 * link. It then checks the original issue's custom fields to decide whether to upload, and
 * attaches the report files under the original's id when one exists. Project short names are
 * fetched once per instance and cached. A missing project mapping or a null reply while creating
 * the issue makes SendReport return null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using NetLoc;
using Paratext.Data.RegistryServerAccess;
using PtxUtils;

namespace Paratext.Data.Feedback
{
	/// <summary>
	/// Handle sending feedback to YouTrack in JSON
	/// </summary>
	public sealed class YouTrackOnlineFeedbackTracker : IOnlineFeedbackTracker
	{
		// key for decrypting the JSON Web Token
		const string passwordHash = "PASSWORD_HASH_PLACEHOLDER";

		readonly TrackerDetailsManager trackerManager;
		/// <summary>
		/// Maps a project shortName to its internal id; PopulateNameToIdMap fills it on first use
		/// and never refreshes it.
		/// </summary>
		Dictionary<string, string> nameToIdMap = new Dictionary<string, string>();

		public YouTrackOnlineFeedbackTracker(TrackerDetailsManager trackerManager)
		{
			this.trackerManager = trackerManager;
		}

		/// <summary>
		/// Sends the report to the feedback service and attaches its files
		/// </summary>
		/// <param name="reportData">data of the report to send</param>
		/// <param name="ignoreAttachmentErrors">boolean value indicating whether or not to abort if the message can't be sent</param>
		/// <returns>Sync response from the feedback service containing the new feedback id</returns>
		public FeedbackTrackerResponse SendReport(FeedbackData reportData, bool ignoreAttachmentErrors)
		{
			if (reportData == null)
				return null;

			var issue = CreateYouTrackIssue(reportData);
			if (issue == null)
				return null;

			// The issue was re-queried after creation, so this is the new issue's id. If the
			// server links it as a duplicate, the report is credited to the original: new "ABC-7"
			// marked as a duplicate of "ABC-2" gives reportId "ABC-2".
			string issueId = GetIssueId(issue);
			var duplicateIssueId = GetDuplicateIssueId(issue);
			var reportId = duplicateIssueId ?? issueId;
			string userMessage = "";
			string occurrenceCount = "";
			// When upload is blocked, the issue still exists and the response still carries the
			// user message and the report id.
			if (AllowReport(duplicateIssueId, out userMessage, out occurrenceCount))
			{
				Trace.TraceInformation("Feedback sent as {0}{1}",
					issueId,
					(duplicateIssueId != null) ? " duplicate of " + duplicateIssueId : "");
				try
				{
					var postResult = UploadYouTrackAttachments(reportData, reportId, occurrenceCount);
					// An empty reply from the upload is only traced, not treated as an exception.
					if (String.IsNullOrEmpty(postResult))
					{
						Trace.TraceError("Failed to attach file to issue " + reportId);
					}
				}
				catch (Exception e)
				{
					Trace.TraceError("Failed to attach files to issue " + reportId);
					Trace.TraceError(e.ToString());
					// Callers that pass false get the attachment exception rethrown, and no
					// response is returned.
					if (!ignoreAttachmentErrors)
						throw;
				}
			}

			return new FeedbackTrackerResponse(userMessage, reportId);
		}

		static bool AllowReport(string duplicateIssueId, out string userMessage, out string occurrenceCount)
		{
			userMessage = "";
			occurrenceCount = "";
			// No duplicate means the report is allowed with an empty message and count. An
			// original that cannot be queried is also allowed.
			if (duplicateIssueId == null)
				return true;

			JObject originalData = QueryIssue(duplicateIssueId);
			if (originalData == null)
				return true; // try to send

			return AllowReport(originalData, ref userMessage, ref occurrenceCount);
		}

		internal static bool AllowReport(JObject issueData, ref string userMessage, ref string occurrenceCount)
		{
			// Without a fields array, or without a "Keep reporting" field, upload stays allowed.
			// It is blocked only when that field's value name is exactly "False". The message and
			// count are copied as text, and a repeated field name keeps its last value.
			if (!(issueData["fields"] is JArray fields))
				return true;
			var allowUploadField = true;
			foreach (var field in fields)
			{
				var fieldName = FieldName(field);
				if (fieldName == "Keep reporting")
				{
					allowUploadField = (field["value"]?["name"]?.ToString() != "False");
				}
				else if (fieldName == "User message")
				{
					userMessage = field["value"]?.ToString() ?? "";
				}
				else if (fieldName == "Occurrence count")
				{
					occurrenceCount = field["value"]?.ToString() ?? "";
				}
			}

			return allowUploadField;
		}

		static string FieldName(JToken field)
		{
			// Yields null when any step of the path is missing, so such a field matches none of
			// the names checked above.
			return field["projectCustomField"]?["field"]?["name"]?.ToString();
		}

		internal static string GetDuplicateIssueId(JObject issue)
		{
			// The first inward "Duplicate" link ends the search. It gives the idReadable of its
			// first trimmed issue, or null if it lists none.
			if (!(issue["links"] is JArray links))
				return null;
			foreach (var link in links)
			{
				if (link["direction"]?.ToString() != "INWARD")
					continue;
				if (link["linkType"]?["name"]?.ToString() != "Duplicate")
					continue;
				return link["trimmedIssues"]?.FirstOrDefault()?["idReadable"]?.ToString();
			}

			return null;
		}

		void PopulateNameToIdMap()
		{
			// Only populates the map once
			if (nameToIdMap.Count > 0)
				return;
			// This runs again whenever the map is still empty, so an empty project list is fetched
			// again on the next report.
			var projectsJson = MakeYouTrackRestCall("admin/projects", fields: "id,shortName");
			foreach (var project in Newtonsoft.Json.Linq.JArray.Parse(projectsJson).ToObject<Project[]>())
			{
				nameToIdMap.Add(project.shortName, project.id);
			}
		}

		JObject CreateYouTrackIssue(FeedbackData reportData)
		{
			var productName = reportData.ProjectId;
			PopulateNameToIdMap();
			// An unknown project only logs a warning; nothing is created on the server.
			if (!nameToIdMap.TryGetValue(productName, out var projectId))
			{
				Trace.TraceWarning("Internal id for YouTrack project ({0} is not defined, report not sent.", productName);
				return null;
			}

			var body = new JObject();

			var project = new JObject();
			project["id"] = projectId;
			body.Add("project", project);
			body.Add("summary", reportData.Subject ?? "");
			body.Add("description", reportData.Description ?? "");

			// The POST asks only for idReadable. The full issue with fields and links comes from
			// QueryIssue afterwards.
			var postResult = MakeYouTrackRestCall("issues", "idReadable", body);
			if (postResult == null)
				return null;

			var issueId = GetIssueId(JObject.Parse(postResult));
			if (issueId == null)
				return null;

			return QueryIssue(issueId);
		}

		static JObject QueryIssue(string issueId)
		{
			// Requests exactly the data read by AllowReport, FieldName and GetDuplicateIssueId.
			var responseData = MakeYouTrackRestCall("issues/" + issueId, "idReadable,fields(projectCustomField(field(name)),value(name)),links(id,linkType(name),trimmedIssues(idReadable),direction)");
			if (responseData == null)
				return null;
			return JObject.Parse(responseData);
		}

		static string GetIssueId(JObject issue)
		{
			// Case-sensitive ordinal match on the key.
			if (!issue.TryGetValue("idReadable", StringComparison.Ordinal, out var idValue))
				return null;

			return idValue.ToString();
		}

		static string MakeYouTrackRestCall(string cgiCall, string fields, JObject bodyData = null)
		{
			// With a body this POSTs JSON with a fields query. Without one it sends a GET and
			// leaves out the query when fields is null.
			var restClient = CreateYouTrackClient();
			if (bodyData != null)
				return restClient.PostJsonFormData(new RESTClient.CgiCallOptions(),
					"youtrack/api/" + cgiCall + "?fields=" + fields, bodyData.ToString());
			return restClient.Get(new RESTClient.CgiCallOptions(),
				"youtrack/api/" + cgiCall + (fields != null ? "?fields=" + fields : ""));
		}

		static RESTClient CreateYouTrackClient()
		{
			// Every REST call builds its client here, so internet access is verified before each
			// request.
			InternetAccess.VerifySafety();
			return new RESTClient(WebRequests.TrackerAddress("https://feedback-tracker.example/"),
				ApplicationProduct.DefaultVersion)
			{
				JwtToken = StringUtils.DecryptStringFromBase64("", passwordHash)
			};
		}

		static string UploadYouTrackAttachments(FeedbackData reportData, string issueId, string occurrenceCount)
		{
			var restClient = CreateYouTrackClient();
			// Uploads get a two-minute timeout (120000 ms).
			restClient.Timeout = 120000;
			// Each attachment becomes a name and byte pair, with the occurrence count worked into
			// its name.
			var multipartData = reportData.Attachments.Select(a =>
				new KeyValuePair<string, byte[]>(RenameAttachment(a.Name, occurrenceCount), a.Data));
			return restClient.PostMultipartFormData("youtrack/api/issues/" + issueId
				+ "/attachments?fields=id,name", null, multipartData);
		}

		static string ReadResponseStr(WebResponse response)
		{
			string json;
			using (TextReader tr = new StreamReader(response.GetResponseStream()))
			{
				json = tr.ReadToEnd();
			}

			return json;
		}

		/// <summary>
		/// Target of the admin/projects JSON; its field names match the requested keys.
		/// </summary>
		internal class Project
		{
			public string shortName;
			public string id;
		}

		static string RenameAttachment(string name, string count)
		{
			// Append the count to the file name to allow us to distinguish duplicates
			if (string.IsNullOrEmpty(count))
				return name;
			// "ProblemReport.zip" with count "3" becomes "ProblemReport3.zip"; an empty count
			// keeps the name unchanged.
			return Path.GetFileNameWithoutExtension(name) + count + Path.GetExtension(name);
		}
	}
}
