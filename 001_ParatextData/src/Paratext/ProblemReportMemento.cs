/*
 * Carries a problem report's fields as settable properties, with a parameterless constructor for
 * serialization and a full constructor that fills every property. Only subject, description and
 * details pass through control-character replacement; the email, flags, product values and project
 * are stored as given.
 */
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace Paratext
{
	public class ProblemReportMemento
	{
		[UsedImplicitly]
		public string Subject { get; set; }
		[UsedImplicitly]
		public string Description { get; set; }
		[UsedImplicitly]
		public string Details { get; set; }
		[UsedImplicitly]
		public string UserEmail { get; set; }
		[UsedImplicitly]
		public bool ManualReport { get; set; }
		[UsedImplicitly]
		public bool KeepUserInformed { get; set; }
		[UsedImplicitly]
		public bool IsTraceFail { get; set; }
		[UsedImplicitly]
		public string ProductName { get; set; }
		[UsedImplicitly]
		public string ProductVersion { get; set; }
		[UsedImplicitly]
		public string ReportProject { get; set; }

		// Parameterless constructor needed for serialization
		public ProblemReportMemento() { }

		public ProblemReportMemento(string subject, string description, string details, string userEmail,
			bool manualReport, bool isTraceFail, string productName, string productVersion, bool keepUserInformed,
			string reportProject)
		{
			Subject = ReplaceControlCharacter(subject);
			Description = ReplaceControlCharacter(description);
			Details = ReplaceControlCharacter(details);
			UserEmail = userEmail;
			ManualReport = manualReport;
			IsTraceFail = isTraceFail;
			ProductName = productName;
			ProductVersion = productVersion;
			KeepUserInformed = keepUserInformed;
			ReportProject = reportProject;
		}

		#region Private Methods
		/// <summary>
		/// Returns null, and text with no character below 32, unchanged. Otherwise it keeps
		/// carriage return and line feed and writes each other character below 32 as "x" plus two
		/// hex digits, so a tab becomes "x09".
		/// </summary>
		private static string ReplaceControlCharacter(string text)
		{
			// Check for presence of problem chars and short-circuit if not found.
			if (text == null || text.All(c => c >= 32))
				return text;

			// The extra capacity of 100 leaves room for growth, since each replaced character adds
			// two characters.
			var bldr = new StringBuilder(text.Length + 100);

			foreach (char c in text)
			{
				if (c == '\r' || c == '\n' || c >= 32)
					bldr.Append(c);
				else
					bldr.AppendFormat("x{0:x2}", (int)c);
			}
			return bldr.ToString();
		}
		#endregion
	}
}
