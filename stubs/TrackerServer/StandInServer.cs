// Stand-in for the issue trackers and REST services the library talks to (not to be had here): a small HTTP
// server on 127.0.0.1 that answers the endpoints the code calls and keeps what it is sent. It signs in whoever
// asks, whatever the token or password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

namespace TrackerServer
{
	/// <summary>
	/// The stand-in server. Endpoints:
	/// youtrack/api/ (JSON tracker): GET admin/projects, POST issues, GET issues/{id}, POST issues/{id}/attachments;
	/// youtrack/rest/ (legacy XML tracker): POST user/login, PUT issue?project=P, GET issue/{id}/link,
	/// POST issue/{id}/execute, GET issue/{id}, POST issue/{id}/attachment?name=N;
	/// echo (any method: answers what it was sent as JSON), files/{name} (download honouring Range);
	/// anything else is 404. An issue sent with the summary of an earlier issue of its project becomes a
	/// duplicate of it, and the earlier issue's "Occurrence count" goes up.
	/// </summary>
	public sealed class StandInServer : IDisposable
	{
		private static readonly HashSet<string> namedValueFields = new HashSet<string> { "Keep reporting" };

		private readonly HttpListener listener = new HttpListener();
		private readonly Thread loop;
		private readonly object sync = new object();
		private readonly List<string> projects = new List<string>();
		private readonly List<TrackerIssue> issues = new List<TrackerIssue>();
		private readonly List<ReceivedRequest> requests = new List<ReceivedRequest>();
		private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		private readonly Dictionary<string, int> dropAfter = new Dictionary<string, int>();

		/// <summary>
		/// Starts the server on a free port of 127.0.0.1.
		/// </summary>
		public StandInServer()
		{
			for (var attempt = 0; ; attempt++)
			{
				Port = FreeTcpPort();
				listener.Prefixes.Clear();
				listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
				try
				{
					listener.Start();
					break;
				}
				catch (HttpListenerException) when (attempt < 5)
				{
				}
			}
			loop = new Thread(Serve) { IsBackground = true, Name = "StandInServer" };
			loop.Start();
		}

		/// <summary>
		/// The port the server listens on.
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// The server's address, e.g. "http://127.0.0.1:5000/".
		/// </summary>
		public string BaseAddress => $"http://127.0.0.1:{Port}/";

		/// <summary>
		/// The issues sent so far.
		/// </summary>
		public List<TrackerIssue> Issues
		{
			get { lock (sync) return issues.ToList(); }
		}

		/// <summary>
		/// The requests received so far.
		/// </summary>
		public List<ReceivedRequest> Requests
		{
			get { lock (sync) return requests.ToList(); }
		}

		/// <summary>
		/// A TCP port of 127.0.0.1 that nothing listens on now.
		/// </summary>
		public static int FreeTcpPort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Adds a tracker project that issues can be sent to.
		/// </summary>
		public void AddProject(string shortName)
		{
			lock (sync)
				projects.Add(shortName);
		}

		/// <summary>
		/// Adds a file for files/{name}. With dropAfterBytes the first download of it breaks off after that many bytes.
		/// </summary>
		public void AddFile(string name, byte[] data, int dropAfterBytes = 0)
		{
			lock (sync)
			{
				files[name] = data;
				if (dropAfterBytes > 0)
					dropAfter[name] = dropAfterBytes;
			}
		}

		/// <summary>
		/// The issue with the id, or null.
		/// </summary>
		public TrackerIssue FindIssue(string id)
		{
			lock (sync)
				return issues.FirstOrDefault(i => i.Id == id);
		}

		/// <summary>
		/// Stops the server.
		/// </summary>
		public void Dispose()
		{
			listener.Close();
			loop.Join(2000);
		}

		#region Serving
		/// <summary>
		/// All requests are taken and answered one at a time on this one thread, so a second client
		/// waits until the first answer is closed, whereas real HTTP servers serve requests side by
		/// side.
		/// </summary>
		private void Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
				{
					return;
				}

				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					try
					{
						Answer(context.Response, 500, "text/plain", e.ToString());
					}
					catch (Exception)
					{
						// The client has gone.
					}
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			var request = context.Request;
			byte[] body;
			using (var buffer = new MemoryStream())
			{
				request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}

			lock (sync)
			{
				requests.Add(new ReceivedRequest
				{
					Method = request.HttpMethod,
					PathAndQuery = request.Url.PathAndQuery,
					Headers = request.Headers,
					Body = body
				});
			}

			var path = request.Url.AbsolutePath.TrimEnd('/');
			var method = request.HttpMethod;
			var response = context.Response;
			Match match;

			// Routing looks only at path and method: query parameters such as the JSON tracker's
			// fields list are never read, so each JSON endpoint answers the same properties
			// whatever is asked, where YouTrack returns only the fields named.
			if (path == "/echo")
				Echo(request, body, response);
			else if ((match = Regex.Match(path, "^/files/(.+)$")).Success && method == "GET")
				Download(Uri.UnescapeDataString(match.Groups[1].Value), request, response);
			else if (path == "/youtrack/api/admin/projects" && method == "GET")
				AnswerJson(response, projects.Select((p, i) => new Dictionary<string, string> { ["id"] = "0-" + i, ["shortName"] = p }));
			else if (path == "/youtrack/api/issues" && method == "POST")
				CreateJsonIssue(body, response);
			else if ((match = Regex.Match(path, "^/youtrack/api/issues/([^/]+)$")).Success && method == "GET")
				AnswerJsonIssue(match.Groups[1].Value, response);
			else if ((match = Regex.Match(path, "^/youtrack/api/issues/([^/]+)/attachments$")).Success && method == "POST")
				AttachJson(match.Groups[1].Value, request, body, response);
			else if (path == "/youtrack/rest/user/login" && method == "POST")
			{
				response.Cookies.Add(new Cookie("YTSESSION", "stand-in", "/"));
				Answer(response, 200, "application/xml", "<login>ok</login>");
			}
			else if (path == "/youtrack/rest/issue" && method == "PUT")
				CreateXmlIssue(request, body, response);
			else if ((match = Regex.Match(path, "^/youtrack/rest/issue/([^/]+)/link$")).Success && method == "GET")
				AnswerXmlLinks(match.Groups[1].Value, response);
			else if ((match = Regex.Match(path, "^/youtrack/rest/issue/([^/]+)/execute$")).Success && method == "POST")
				Execute(match.Groups[1].Value, body, response);
			else if ((match = Regex.Match(path, "^/youtrack/rest/issue/([^/]+)/attachment$")).Success && method == "POST")
				AttachXml(match.Groups[1].Value, request, body, response);
			else if ((match = Regex.Match(path, "^/youtrack/rest/issue/([^/]+)$")).Success && method == "GET")
				AnswerXmlIssue(match.Groups[1].Value, response);
			else
				Answer(response, 404, "text/plain", "Not found: " + path);
		}
		#endregion

		#region Generic endpoints
		private static void Echo(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
		{
			var query = request.QueryString.AllKeys.Where(k => k != null).ToDictionary(k => k, k => request.QueryString[k]);
			var echo = new Dictionary<string, object>
			{
				["method"] = request.HttpMethod,
				["query"] = query,
				["contentType"] = request.ContentType,
				["authorization"] = request.Headers["Authorization"],
				["userAgent"] = request.UserAgent,
				["body"] = Encoding.UTF8.GetString(body)
			};
			if ((request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
				echo["form"] = ParseForm(body);
			if ((request.ContentType ?? "").StartsWith("multipart/form-data"))
			{
				echo["parts"] = FormPart.Parse(request.ContentType, body).Select(p => new Dictionary<string, string>
				{
					["name"] = p.Name,
					["filename"] = p.FileName,
					["content"] = Encoding.UTF8.GetString(p.Data)
				}).ToList();
			}
			AnswerJson(response, echo);
		}

		private void Download(string name, HttpListenerRequest request, HttpListenerResponse response)
		{
			byte[] data;
			int drop;
			lock (sync)
			{
				if (!files.TryGetValue(name, out data))
				{
					Answer(response, 404, "text/plain", "No file " + name);
					return;
				}
				if (dropAfter.TryGetValue(name, out drop))
					dropAfter.Remove(name);
			}

			var from = 0;
			var to = data.Length - 1;
			// Only a range of the form bytes=N- or bytes=N-M is honoured, and only the first in a
			// list; a suffix range such as bytes=-500 fails the pattern and the whole file goes
			// out with 200, whereas a server following the HTTP range rules sends the last 500
			// bytes.
			var range = Regex.Match(request.Headers["Range"] ?? "", @"bytes=(\d+)-(\d*)");
			if (range.Success)
			{
				from = int.Parse(range.Groups[1].Value);
				if (range.Groups[2].Value.Length > 0)
					to = (int)Math.Min(to, long.Parse(range.Groups[2].Value));
				response.StatusCode = 206;
				response.AddHeader("Content-Range", $"bytes {from}-{to}/{data.Length}");
			}
			response.ContentType = "application/octet-stream";
			// A start just at the end, e.g. bytes=50- on a 50-byte file, gives 49 - 50 + 1 = 0
			// bytes and a 206 with an empty body, where HTTP answers 416 for a range that cannot
			// be satisfied.
			var length = Math.Max(0, to - from + 1);
			response.ContentLength64 = length;
			if (drop > 0 && drop < length)
			{
				response.OutputStream.Write(data, from, drop);
				response.OutputStream.Flush();
				response.Abort();
				return;
			}
			response.OutputStream.Write(data, from, length);
			response.Close();
		}
		#endregion

		#region JSON tracker
		private void CreateJsonIssue(byte[] body, HttpListenerResponse response)
		{
			using (var json = JsonDocument.Parse(body))
			{
				var root = json.RootElement;
				var projectId = root.GetProperty("project").GetProperty("id").GetString();
				string project;
				lock (sync)
				{
					var index = int.Parse(projectId.Substring(projectId.IndexOf('-') + 1));
					project = index < projects.Count ? projects[index] : null;
				}
				if (project == null)
				{
					Answer(response, 400, "application/json", "{\"error\":\"no such project\"}");
					return;
				}
				var issue = AddIssue(project, root.GetProperty("summary").GetString(), root.GetProperty("description").GetString());
				AnswerJson(response, new Dictionary<string, string> { ["idReadable"] = issue.Id });
			}
		}

		private void AnswerJsonIssue(string id, HttpListenerResponse response)
		{
			var issue = FindIssue(id);
			if (issue == null)
			{
				Answer(response, 404, "application/json", "{\"error\":\"no such issue\"}");
				return;
			}

			var fields = new List<object>();
			var links = new List<object>();
			lock (sync)
			{
				foreach (var field in issue.Fields)
				{
					fields.Add(new Dictionary<string, object>
					{
						["projectCustomField"] = new { field = new { name = field.Key } },
						["value"] = namedValueFields.Contains(field.Key) ? (object)new { name = field.Value } : field.Value
					});
				}
				if (issue.DuplicateOf != null)
				{
					links.Add(new Dictionary<string, object>
					{
						["id"] = "link-" + issue.Id,
						["linkType"] = new { name = "Duplicate" },
						["direction"] = "INWARD",
						["trimmedIssues"] = new[] { new { idReadable = issue.DuplicateOf } }
					});
				}
			}
			AnswerJson(response, new Dictionary<string, object> { ["idReadable"] = issue.Id, ["fields"] = fields, ["links"] = links });
		}

		private void AttachJson(string id, HttpListenerRequest request, byte[] body, HttpListenerResponse response)
		{
			var issue = FindIssue(id);
			if (issue == null)
			{
				Answer(response, 404, "application/json", "{\"error\":\"no such issue\"}");
				return;
			}

			var added = new List<object>();
			lock (sync)
			{
				foreach (var part in FormPart.Parse(request.ContentType, body))
				{
					var name = part.FileName ?? part.Name;
					issue.Attachments.Add(new KeyValuePair<string, byte[]>(name, part.Data));
					added.Add(new { id = issue.Id + "-a" + issue.Attachments.Count, name });
				}
			}
			AnswerJson(response, added);
		}
		#endregion

		#region Legacy XML tracker
		private void CreateXmlIssue(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
		{
			// The project is not checked against those added with AddProject, as CreateJsonIssue
			// does, so any project name, even a missing one, gets an issue; YouTrack refuses an
			// issue for a project it does not have.
			var project = request.QueryString["project"];
			var form = ParseForm(body);
			form.TryGetValue("summary", out var summary);
			form.TryGetValue("description", out var description);
			var issue = AddIssue(project, summary, description);
			response.StatusCode = 201;
			response.AddHeader("Location", $"{BaseAddress}youtrack/rest/issue/{issue.Id}");
			response.Close();
		}

		private void AnswerXmlLinks(string id, HttpListenerResponse response)
		{
			var xml = new StringBuilder("<issueLinks>");
			lock (sync)
			{
				foreach (var issue in issues.Where(i => i.DuplicateOf != null && (i.Id == id || i.DuplicateOf == id)))
					xml.Append($"<issueLink typeName=\"Duplicate\" target=\"{issue.Id}\" source=\"{issue.DuplicateOf}\"/>");
			}
			xml.Append("</issueLinks>");
			Answer(response, 200, "application/xml", xml.ToString());
		}

		private void Execute(string id, byte[] body, HttpListenerResponse response)
		{
			var issue = FindIssue(id);
			if (issue == null)
			{
				Answer(response, 404, "application/xml", "<error>no such issue</error>");
				return;
			}

			ParseForm(body).TryGetValue("command", out var command);
			command = command ?? "";
			lock (sync)
			{
				issue.Commands.Add(command);
				// Only Area, tag, All related emails and Subscribers change the issue; any other
				// command is stored in Commands and still answered as applied, where YouTrack
				// applies any field or tag command and answers an error for one it cannot apply.
				const string stop = @"(?= Area | tag | All related emails | Subscribers |$)";
				var area = Regex.Match(command, "(?:^| )Area (.+?)" + stop);
				if (area.Success)
					issue.Fields["Area"] = area.Groups[1].Value;
				foreach (Match tag in Regex.Matches(command, "(?:^| )tag (.+?)" + stop))
					issue.Tags.Add(tag.Groups[1].Value);
				var emails = Regex.Match(command, "All related emails \"([^\"]*)\"");
				if (emails.Success)
					issue.Fields["All related emails"] = emails.Groups[1].Value;
				var subscribers = Regex.Match(command, "Subscribers \"([^\"]*)\"");
				if (subscribers.Success)
					issue.Fields["Subscribers"] = subscribers.Groups[1].Value;
			}
			// An empty answer means the command was applied.
			Answer(response, 200, "application/xml", "");
		}

		private void AnswerXmlIssue(string id, HttpListenerResponse response)
		{
			var issue = FindIssue(id);
			if (issue == null)
			{
				Answer(response, 404, "application/xml", "<error>no such issue</error>");
				return;
			}

			var xml = new StringBuilder($"<issue id=\"{issue.Id}\">\n");
			lock (sync)
			{
				var fields = new Dictionary<string, string> { ["summary"] = issue.Summary, ["description"] = issue.Description };
				foreach (var field in issue.Fields)
					fields[field.Key] = field.Value;
				foreach (var field in fields)
					xml.Append($"<field name=\"{field.Key}\"><value>{SecurityElement.Escape(field.Value ?? "")}</value></field>\n");
			}
			xml.Append("</issue>");
			Answer(response, 200, "application/xml", xml.ToString());
		}

		private void AttachXml(string id, HttpListenerRequest request, byte[] body, HttpListenerResponse response)
		{
			var issue = FindIssue(id);
			if (issue == null)
			{
				Answer(response, 404, "application/xml", "<error>no such issue</error>");
				return;
			}

			var name = request.QueryString["name"];
			lock (sync)
			{
				foreach (var part in FormPart.Parse(request.ContentType, body))
					issue.Attachments.Add(new KeyValuePair<string, byte[]>(name ?? part.FileName, part.Data));
				response.AddHeader("Location", $"{BaseAddress}youtrack/rest/issue/{id}/attachment/{issue.Attachments.Count}");
			}
			response.StatusCode = 201;
			response.Close();
		}
		#endregion

		#region Helpers
		private TrackerIssue AddIssue(string project, string summary, string description)
		{
			lock (sync)
			{
				var original = issues.FirstOrDefault(i => i.Project == project && i.Summary == summary && i.DuplicateOf == null);
				var issue = new TrackerIssue
				{
					Id = project + "-" + (issues.Count(i => i.Project == project) + 1),
					Project = project,
					Summary = summary,
					Description = description,
					DuplicateOf = original?.Id
				};
				issue.Fields["Keep reporting"] = "True";
				issue.Fields["Occurrence count"] = "1";
				if (original != null)
					original.Fields["Occurrence count"] = (int.Parse(original.Fields["Occurrence count"]) + 1).ToString();
				issues.Add(issue);
				return issue;
			}
		}

		private static Dictionary<string, string> ParseForm(byte[] body)
		{
			var form = new Dictionary<string, string>();
			foreach (var pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				var parts = pair.Split('=', 2);
				form[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
			}
			return form;
		}

		private static string Unescape(string text)
		{
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}

		private static void AnswerJson(HttpListenerResponse response, object value)
		{
			Answer(response, 200, "application/json", JsonSerializer.Serialize(value));
		}

		private static void Answer(HttpListenerResponse response, int status, string contentType, string text)
		{
			var data = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
			response.Close();
		}
		#endregion
	}
}
