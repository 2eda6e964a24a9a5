/*
 * Builds the text of a problem report as indented, CRLF-terminated "name: value" lines.
 * DetailsStringBuilder creates the builder and calls Initialize, which writes the shared details
 * in a fixed order. Initialize calls the three abstract hooks at set points, so a subclass
 * supplies the product, platform and .NET version lines. The returned builder can take further
 * lines.
 */
using System;
using System.Text;
using System.Threading;
using Paratext.Data.Users;
using PtxUtils;
using SIL.WritingSystems;
using static System.FormattableString;

namespace Paratext.Data.ProblemReporter
{
	/// <summary>
	/// A class to create problem report details.
	/// </summary>
	public abstract class ProblemReportDetailsCreator
	{
		/// <summary>Add the .net version of the platform</summary>
		protected abstract void AppendDotNetVersion(StringBuilder sb);

		/// <summary>Add information about the product, e.g. Paratext.</summary>
		protected abstract void AppendProductDetails(StringBuilder sb);

		/// <summary>Add information about the platform, e.g. OSX, Windows, Linux.</summary>
		protected abstract void AppendPlatformDetails(StringBuilder sb);

		/// <summary>Initializes the problem report.</summary>
		protected void Initialize(StringBuilder sb, string area, bool keepInformed, string supporterEmail, Feedback.FeedbackType feedbackType)
		{
			// Product details come first, ahead of the feedback type, so the subclass's product
			// lines lead the report.
			AppendProductDetails(sb);
			sb.AppendFormat("      Feedback Type: {0}\r\n", feedbackType);
			sb.AppendFormat("      RegUser: {0}\r\n", RegistrationInfo.DefaultUser.Name);
			// No line break is written yet, so that a supporter address, when given, can follow on
			// the same line after a comma. The break is written afterwards.
			sb.AppendFormat("      Email: {0}", RegistrationInfo.DefaultUser.EmailAddress);
			if (!String.IsNullOrEmpty(supporterEmail))
			{
				sb.AppendFormat(", {0}", supporterEmail);
			}
			sb.AppendFormat("\r\n");
			sb.AppendFormat("      Keep Informed: {0}\r\n", keepInformed);
			if (!String.IsNullOrEmpty(area))
			{
				sb.AppendFormat("      Area: {0}\r\n", area);
			}
			// The two package version lines appear only when the long Linux version string is not
			// empty.
			if (!String.IsNullOrEmpty(Platform.LongLinuxVersionString))
			{
				sb.AppendFormat("      Package Version: {0}\r\n", Platform.LongLinuxVersionString);
				sb.AppendFormat("      FW Package Version: {0}\r\n", Platform.FieldWorksVersionString);
			}
			sb.AppendFormat("      User: {0}\r\n", Environment.UserName);
			sb.AppendFormat("      Computer Name: {0}\r\n", Platform.ComputerName);
			sb.AppendFormat("      OSVersion: {0} ({1})\r\n", Platform.RealVersionString, Platform.OSArchitectureString);
			AppendPlatformDetails(sb);
			AppendDotNetVersion(sb);
			// Passing true makes GetTotalMemory collect garbage before measuring, so this step can
			// pause briefly. The result is divided by 1024 to give KB, for example 2,097,152 bytes
			// gives 2048.
			sb.AppendFormat("      Managed Memory Size: {0} KBs\r\n", GC.GetTotalMemory(true) / 1024);
			sb.AppendFormat("      Html Renderer: Firefox\r\n");
			sb.AppendFormat("      Culture: {0}\r\n", Thread.CurrentThread.CurrentCulture.Name);
			// The proxy mode is added in parentheses only when the status is ProxyOnly. Invariant
			// formats the interpolated values with the invariant culture.
			sb.Append(Invariant($"      Internet Access: {InternetAccess.RawStatus}{(InternetAccess.Status == InternetUse.ProxyOnly ? " (" + InternetAccess.ProxyMode + ")" : "")}\r\n"));
			sb.Append(Invariant($"      Paratext Servers: {InternetAccess.SelectedServers}\r\n"));
		}

		/// <summary>Creates a StringBuilder for problem report details.</summary>
		public StringBuilder DetailsStringBuilder(string area, bool keepInformed,
			string supporterEmail, Feedback.FeedbackType feedbackType)
		{
			// A builder is returned instead of a string so that callers can append more lines.
			var detailsBuilder = new StringBuilder();
			Initialize(detailsBuilder, area, keepInformed, supporterEmail, feedbackType);
			return detailsBuilder;
		}
	}
}
