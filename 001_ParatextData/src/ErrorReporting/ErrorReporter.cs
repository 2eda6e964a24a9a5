using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using JetBrains.Annotations;
using NetLoc;
using Paratext.Data.Users;
using static PtxUtils.ErrorUtils;
using static PtxUtils.Progress.ProgressUtils;
using static PtxUtils.Alert;

namespace Paratext.Data.ErrorReporting
{
	public class ErrorReporter
	{
		/// <summary>
		/// Share one error reporter object across the application.
		/// </summary>
		public static ErrorReporter Default = new ErrorReporter();

		/// <summary>
		/// Sent when an unhandled exception reaches the application domain.
		/// This gives a chance to flush data, etc.
		/// </summary>
		[PublicAPI]
		public event EventHandler<UnhandledExceptionEventArgs> ApplicationUnknownExceptionThrown;

		/// <summary>
		/// Connects the unhandled exception event to our handler, so it can
		/// gracefully display or log some sort of error box to the user. You want to do
		/// this in the App.Run function, or during initialization of your application's
		/// top-level form.
		/// </summary>
		public virtual void InitializeExceptionHandlers()
		{
			AppDomain.CurrentDomain.UnhandledException += Default.CurrentDomain_UnhandledException;
		}

		/// <summary>
		/// Reports the given exception with the given attachments, unless the exception
		/// or one of its inner exceptions is handled by HandleException.
		/// </summary>
		public void ReportException(Exception exception, params ProblemReportAttachment[] attachments)
		{
			// Check each of the layers of exceptions; stop if any of them is handled.
			for (var ex = exception; ex != null; ex = ex.InnerException)
			{
				if (HandleException(ex, exception))
					return;
			}

			IgnoreErrors("Trying to report a problem", () => ReportException(exception, RegistrationInfo.EmailAddress, attachments));
		}

		protected virtual bool HandleException(Exception exception, Exception baseException)
		{
			// Ignore these exception types completely.
			switch (exception)
			{
				// Ignore requests to abort a thread.
				case ThreadAbortException _:
				// Ignore UAC dialog cancel.
				case Win32Exception win32Exception when win32Exception.NativeErrorCode == 1223:
					return true;
			}
			return false;
		}

		protected virtual void ReportException(Exception exception, string usersEmail,
			ProblemReportAttachment[] attachments)
		{
		}

		/// <summary>
		/// Reports the given exception
		/// </summary>
		protected void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ApplicationUnknownExceptionThrown?.Invoke(this, e);

			// If this is running in another thread (such as during initialization), we need to
			// be sure to report the error in the UI thread.
			InvokeLaterOnUIThread(() => ReportException((Exception)e.ExceptionObject));
		}

		/// <summary>
		/// Retrieves the filename from inside a file access exception
		/// </summary>
		public static string ExtractFilename(Exception ex)
		{
			var fnfException = ex as FileNotFoundException;
			if (fnfException != null && !string.IsNullOrEmpty(fnfException.FileName))
				return fnfException.FileName;
			var message = ex.Message;

			// .NET Framework exception messages have the filename inside single quotes or
			// double quotes.
			var start = message.IndexOf('\'');
			var end = message.LastIndexOf('\'');
			if (start > 0 && end > start)
				return message.Substring(start + 1, end - start - 1);

			start = message.IndexOf('"');
			end = message.LastIndexOf('"');
			if (start > 0 && end > start)
				return message.Substring(start + 1, end - start - 1);
			return "unknown";
		}

		public static string ExtractFilename(string message, string beforeMessage, string afterMessage)
		{
			var start = message.IndexOf(beforeMessage, StringComparison.Ordinal);
			var end = message.LastIndexOf(afterMessage, StringComparison.Ordinal);
			if (start > 0 && end >= start + beforeMessage.Length)
				return message.Substring(start + beforeMessage.Length, end - start - beforeMessage.Length);
			
			return "unknown";
		}

		public static void ReportConnectionLostException()
		{
			Show(Localizer.Str("Paratext could not connect to the Internet Server or lost its connection to the Internet Server.\n" +
			                   "\n" +
			                   "If you are trying to Send/Receive via the Internet Server, please look in Help for \"Connection Lost\" in order to solve this problem."),
				Localizer.Str("Paratext"));
		}

		public static void ReportAccessDeniedException(string fileName)
		{
			Show(string.Format(Localizer.Str(
					"Paratext cannot perform this operation because access to a file ({0}) is denied.\n" +
					"\n" +
					"Please look in Help for \"Access denied\" in order to solve this problem."), fileName),
				Localizer.Str("Paratext"));
			Trace.TraceInformation("~~~ Paratext cannot perform this operation because access to a file " +
				$"({fileName}) is denied.");
		}
	}

}
