using System;
using System.Diagnostics;

namespace PtxUtils
{
	/// <summary>
	/// Running code whose failure is not critical, and logging errors to the trace.
	/// </summary>
	public static class ErrorUtils
	{
		/// <summary>
		/// Runs the action; an exception it throws is written to the trace with the reason it may
		/// be ignored (unless silent is true) and goes no further.
		/// </summary>
		public static void IgnoreErrors(string reason, Action action, bool silent = false)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				if (!silent)
					Trace.TraceWarning("Ignored error ({0}): {1}", reason, e);
			}
		}

		/// <summary>
		/// Runs the function and gives its result; when it throws, the exception is written to
		/// the trace (unless silent is true) and default(T) is given.
		/// </summary>
		public static T IgnoreErrors<T>(string reason, Func<T> func, bool silent = false)
		{
			try
			{
				return func();
			}
			catch (Exception e)
			{
				if (!silent)
					Trace.TraceWarning("Ignored error ({0}): {1}", reason, e);
				return default(T);
			}
		}

		/// <summary>
		/// Writes the message and the current stack to the trace.
		/// </summary>
		public static void LogStackTrace(string message)
		{
			Trace.TraceInformation("{0}{1}{2}", message, Environment.NewLine, new StackTrace(1, true));
		}

		/// <summary>
		/// Writes the exception, with its stack, to the trace.
		/// </summary>
		public static void LogException(Exception e)
		{
			Trace.TraceError(e.ToString());
		}
	}
}
