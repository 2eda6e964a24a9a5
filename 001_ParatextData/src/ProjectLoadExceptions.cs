/*
 * Exceptions for a missing projects folder, a project load that fails for a stated reason, and a
 * project not found by name.
 */
using System;

namespace Paratext.Data
{
	[Serializable]
	public sealed class ProjectsFolderMissingException : Exception
	{
		public ProjectsFolderMissingException() : base()
		{
		}
	}

	[Serializable]
	public sealed class ProjectLoadException : Exception
	{
		public ProjectLoadException(string message, UnsupportedReason reason) : base(message)
		{
			Reason = reason;
		}

		public UnsupportedReason Reason { get; }
	}

	[Serializable]
	public class ProjectNotFoundException : Exception
	{
		public readonly string ProjectName;

		public ProjectNotFoundException(string name) : base($"Project not found: {name}")
		{
			// A null name becomes "Unknown" here, though the message shows the name as given.
			ProjectName = name ?? "Unknown";
		}
	}
}
