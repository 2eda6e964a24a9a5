/*
 * Holds a named byte payload for problem reports. The payload comes from a given array or from a
 * file read once at construction; the log subclass instead builds it from a log listener each time
 * Data is read.
 */
using System.IO;
using System.Text;
using JetBrains.Annotations;
using PtxUtils;

namespace Paratext.Data.ErrorReporting
{
	/// <summary>
	/// Stores and retrieves attachment data for error reporting.
	/// </summary>
	public class ProblemReportAttachment
	{
		public string Name;
		readonly byte[] data;

		public virtual byte[] Data => data;

		internal ProblemReportAttachment(string name)
		{
			Name = name;
		}

		public ProblemReportAttachment(string name, byte[] data)
		{
			Name = name;
			this.data = data;
		}

		[PublicAPI]
		public ProblemReportAttachment(string name, string path)
		{
			Name = name;
			// The attachment name doubles as the file name and is joined to the folder path before
			// reading.
			data = File.ReadAllBytes(Path.Combine(path, name));
		}
	}

	[PublicAPI]
	public class ProblemReportLogAttachment : ProblemReportAttachment
	{
		private readonly LogTraceListener logger;

		public ProblemReportLogAttachment(string name, LogTraceListener logger)
			: base(name)
		{
			this.logger = logger;
		}

		public override byte[] Data
		{
			get
			{
				logger.Flush();
				return Encoding.UTF8.GetBytes(logger.LogData);
			}
		}
	}
}
