using System;
using PtxUtils;

namespace Paratext.Data
{
	[StableAPI]
	public sealed class ErrorMessageInfo
	{
		/// <summary>
		/// Constructor is only used from PT9 itself, so is not marked 'StableAPI'
		/// </summary>
		public ErrorMessageInfo(Exception exception, string projectName, Enum<ProjectType> projectType)
		{
			Exception = exception;
			ProjectName = projectName;
			ProjecType = projectType;
		}

		[StableAPI]
		public Exception Exception { get; }

		[StableAPI]
		public string ProjectName { get; }

		[StableAPI]
		public Enum<ProjectType> ProjecType { get; }

		[StableAPI]
		public UnsupportedReason Reason => (Exception as ProjectLoadException)?.Reason ?? UnsupportedReason.Unspecified;
	}
}
