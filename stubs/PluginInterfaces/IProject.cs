// Stand-in for the plug-in contract assembly (not available here): only the members this library implements or calls, written from its callers.

using System;

namespace Paratext.PluginInterfaces
{
	/// <summary>
	/// A project a plug-in can read and change.
	/// </summary>
	public interface IProject : IReadOnlyProject
	{
		/// <summary>A lock for writing a chapter of a book (chapter 0: the whole book); null if another holds it.
		/// The host calls <paramref name="releaseRequested"/> when someone else needs the lock.</summary>
		IWriteLock RequestWriteLock(IPluginObject obj, Action<IWriteLock> releaseRequested, int bookNum, int chapterNum);

		/// <summary>Writes the USFM of a chapter of a book (chapter 0: the whole book) under a lock that covers it.</summary>
		void PutUSFM(IWriteLock writeLock, string usfm, int bookNum, int chapterNum);
	}
}
