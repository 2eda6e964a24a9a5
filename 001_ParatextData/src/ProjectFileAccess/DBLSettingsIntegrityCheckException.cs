using System;

namespace Paratext.Data.ProjectFileAccess
{
	/// <summary>
	/// Thrown when the DBL metadata of a resource is invalid.
	/// </summary>
	public sealed class DBLSettingsIntegrityCheckException : Exception
	{
		/// <summary>
		/// The DBL metadata of <paramref name="projectName"/> is invalid, as <paramref name="message"/> says.
		/// </summary>
		public DBLSettingsIntegrityCheckException(string projectName, string message)
			: base(projectName + ": " + message)
		{
		}
	}
}
