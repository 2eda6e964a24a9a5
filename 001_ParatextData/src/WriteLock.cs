namespace Paratext.Data
{
	/// <summary>
	/// A lock on a scope of project or settings data, obtained from <see cref="WriteLockManager"/>.
	/// While it is active no other lock may overlap its scope.
	/// </summary>
	public interface WriteLock
	{
		/// <summary>
		/// The data this lock covers.
		/// </summary>
		WriteScope Scope { get; }

		/// <summary>
		/// True until the lock is released (or stolen).
		/// </summary>
		bool Active { get; }

		/// <summary>
		/// Releases the lock without telling listeners of a change.
		/// </summary>
		void Release();

		/// <summary>
		/// Releases the lock and tells listeners that the data of <paramref name="subscope"/>
		/// (the whole scope when null) changed.
		/// </summary>
		void ReleaseAndNotify(WriteScope subscope = null);

		/// <summary>
		/// Tells listeners that the data of <paramref name="writeScope"/> changed; it must lie
		/// within the lock's scope.
		/// </summary>
		void NotifyChange(WriteScope writeScope);

		/// <summary>
		/// Throws an ArgumentException unless this lock is active and covers the given chapter
		/// (chapter 0: the whole book) of the project.
		/// </summary>
		void VerifyTextLock(ScrText scrText, int bookNum, int chapterNum);
	}
}
