using System;
using PtxUtils;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A lock that performs no action.
	/// </summary>
	public class ProgressInfoLock : PersistedFileLock, IDisposable
	{
		/// <summary>
		/// Dispose and MarkDataModified do nothing, so using this lock never saves or flags
		/// changes.
		/// </summary>
		public void Dispose()
		{
		}

		public void MarkDataModified()
		{
		}
	}
}
