using System;

namespace Paratext.Data
{
	/// <summary>
	/// The update lock of a <see cref="PersistedFile"/>; dispose it when the change is made.
	/// </summary>
	public interface PersistedFileLock : IDisposable
	{
		/// <summary>
		/// Marks the file's data as changed, so it is written when the lock is given up.
		/// </summary>
		void MarkDataModified();
	}
}
