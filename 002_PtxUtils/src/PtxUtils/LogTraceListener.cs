using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;

namespace PtxUtils
{
	/// <summary>
	/// A trace listener that keeps what is traced in memory (the latest part, up to a limit),
	/// each line starting with a time and thread prefix, so it can be attached to a report.
	/// </summary>
	public class LogTraceListener : TraceListener
	{
		private const int maxLength = 1024 * 1024;
		private readonly object syncRoot = new object();
		private readonly StringBuilder log = new StringBuilder();
		private bool atLineStart = true;

		/// <summary>
		/// The prefix of a traced line: time, thread id, and the given text.
		/// </summary>
		public static string CreateTracePrefix(string text)
		{
			return DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" +
				Thread.CurrentThread.ManagedThreadId + "]" + text + ": ";
		}

		/// <summary>
		/// What was traced so far (the latest part when it grew past the limit).
		/// </summary>
		public string LogData
		{
			get
			{
				lock (syncRoot)
					return log.ToString();
			}
		}

		/// <summary>
		/// Writes text to the log.
		/// </summary>
		public override void Write(string message)
		{
			lock (syncRoot)
			{
				if (atLineStart)
					log.Append(CreateTracePrefix(""));
				log.Append(message);
				atLineStart = false;
				Trim();
			}
		}

		/// <summary>
		/// Writes a line to the log.
		/// </summary>
		public override void WriteLine(string message)
		{
			lock (syncRoot)
			{
				Write(message);
				log.Append(Environment.NewLine);
				atLineStart = true;
			}
		}

		/// <summary>
		/// Nothing is buffered outside the log, so there is nothing to flush.
		/// </summary>
		public override void Flush()
		{
		}

		private void Trim()
		{
			if (log.Length > maxLength)
				log.Remove(0, log.Length - maxLength / 2);
		}
	}
}
