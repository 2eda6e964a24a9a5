// Stand-in for the issue trackers the library reports to (not to be had here): one issue as the stand-in keeps it.
using System.Collections.Generic;

namespace TrackerServer
{
	/// <summary>
	/// An issue the stand-in tracker was sent, with its fields, links and attachments.
	/// </summary>
	public sealed class TrackerIssue
	{
		/// <summary>
		/// The readable id, e.g. "PTXS-3".
		/// </summary>
		public string Id { get; internal set; }

		/// <summary>
		/// The short name of the issue's project.
		/// </summary>
		public string Project { get; internal set; }

		/// <summary>
		/// The summary (title) of the issue.
		/// </summary>
		public string Summary { get; internal set; }

		/// <summary>
		/// The description of the issue.
		/// </summary>
		public string Description { get; internal set; }

		/// <summary>
		/// The id of the issue this one duplicates, or null.
		/// </summary>
		public string DuplicateOf { get; internal set; }

		/// <summary>
		/// Custom fields by name ("Keep reporting", "Occurrence count", "User message", "Area", ...).
		/// </summary>
		public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

		/// <summary>
		/// The tags given by commands.
		/// </summary>
		public List<string> Tags { get; } = new List<string>();

		/// <summary>
		/// The commands the issue was sent (legacy tracker).
		/// </summary>
		public List<string> Commands { get; } = new List<string>();

		/// <summary>
		/// The attached files by name, in the order they came.
		/// </summary>
		public List<KeyValuePair<string, byte[]>> Attachments { get; } = new List<KeyValuePair<string, byte[]>>();
	}
}
