using System;
using System.Linq;
using System.Threading;
using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// The exception to throw when trying to save a project data
	/// with a version greater than the version of this app of if compiling with no retired features and
	/// the data trying to be saved is a retired feature.
	/// </summary>
	[Serializable]
	public class ProjectDataNotSupportedException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectDataNotSupportedException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public ProjectDataNotSupportedException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// A persisted file for which multiple clients can notify each other of changes to the file.
	/// </summary>
	public abstract class PersistedFile
	{
		/// <summary/>
		protected readonly WriteScope writeScope;
		private readonly object syncHandle = new object();

		private PersistedFileLockImpl updateLock;
		/// <summary>
		/// This holds the last lock released by ReleaseWriteLock, so that ChangeListener can
		/// recognise notifications about this file's own save.
		/// </summary>
		private WriteLock releasedWriteLock;

		/// <summary>
		/// The public cache of all project-specific persisted files. The created PersistedFiles are
		/// weak-referenced. The most recently used ones can be forced not to be collected until later.
		/// New and more sophisticated caching algorithms could be added in our implementation of the
		/// WeakMRUCache class in PtxUtils without changing the projects that leverage PersistedFile.
		/// </summary>
		protected static readonly WeakMRUCache<string, PersistedFile> cache = new WeakMRUCache<string, PersistedFile>();

		/// <summary/>
		protected PersistedFile(WriteScope writeScope)
		{
			this.writeScope = writeScope;
			// Listen for changes to write locks so that, by default, we can track state internally.
			if (writeScope != null)
				WriteLockManager.Default.AddChangeListener(ChangeListener, true, writeScope,
					WriteLockManager.ListenerScopeTypes.Overlaps);
		}

		/// <summary>
		/// Reads the data of this file from disk.
		/// </summary>
		protected abstract void ReadFromDisk();

		/// <summary>
		/// Writes the data of this file to disk.
		/// </summary>
		protected abstract void WriteToDisk();

		/// <summary>
		/// Gets the cached file for the given key, creating it if it is not in the cache.
		/// </summary>
		/// <param name="cacheKey"></param>
		/// <param name="createFunc"></param>
		/// <returns></returns>
		protected static T FromCache<T>(string cacheKey, Func<T> createFunc) where T : PersistedFile
		{
			// When the key is already cached, the existing instance is returned and createFunc is
			// not called. An entry of a different type for the same key causes an
			// InvalidCastException.
			return (T)cache.Get(cacheKey, _ => createFunc());
		}

		/// <summary>
		/// Persists the file, writes any modifications to disk, and releases the update lock.
		/// </summary>
		public void Save() { Save(true); }

		/// <summary>
		/// Persists the file, writes any modifications to disk, and releases the update lock.
		/// </summary>
		/// <param name="notify">Should changes made to the file be deliverd to ChangeListeners in
		/// other processes?</param>
		public void Save(bool notify)
		{
			ReleaseWriteLock(notify);
		}

		/// <summary>
		/// Cancels the update lock that may be outstanding at the moment. Current state of the
		/// object is discarded and the object is reloaded from disk if possible.
		/// </summary>
		public virtual void CancelChanges()
		{
			lock (syncHandle)
			{
				// Release the lock (if we haven't released it already)
				// We do not want to save the changes we are discarding
				if (updateLock != null)
				{
					if (updateLock.Active)
						updateLock.Release();
					updateLock = null;
				}
			}
			Reload();
		}

		/// <summary>
		/// Gets the write scope under which changes to this file should be made as part of a
		/// transaction. Changes to the file may be (though are not necessarily) persisted to disk
		/// outside of the transaction, but file-changed notifications (and possibly locks) will
		/// definitely be deferred until the transaction is committed. A null indicates changes are
		/// not dependent on any other resource than the file itself, meaning that locking and
		/// listening are done to handle changes in memory rather than locking access to the disk,
		/// improving efficiency.
		/// After making lots of changes and releasing the write lock, changes end up on disk and
		/// options become available to those tracking the file changes and edit activity. If the
		/// scope consists of multiple claims, changes cannot be made to any one of the claims
		/// without locking all resources claimed in that scope.
		/// This property also allows creating a new file by passing in a (new) scope for it to use.
		/// </summary>
		public WriteScope WriteScope
		{
			get { return writeScope; }
		}

		/// <summary>
		/// Used for unit testing to ensure we are not leveraging data from previous tests.
		/// </summary>
		internal static void ClearAllCachedPersistedFiles()
		{
			// The keys are copied with ToList first, so the cache is not changed while it is being
			// enumerated.
			foreach (string key in cache.Entries.Select(e => e.Key).ToList())
				cache.RemoveKey(key);
		}

		/// <summary>
		/// Receives notifications of changes to WriteLock or WriteScope objects that are related
		/// to this file's write scope in this process or another process (via the Write Lock
		/// Monitor utility). The default behavior is to reload the file from disk.
		/// </summary>
		/// <param name="changeLock">Only present if we haven't released it</param>
		/// <param name="changeScope"></param>
		protected virtual void ChangeListener(WriteLock changeLock, WriteScope changeScope)
		{
			// When a notification comes from the lock this file released itself, the disk already
			// holds the in-memory data, so reloading would only repeat work.
			if (changeLock == releasedWriteLock)
				return; // notification of my own change; already have the info in memory
			Reload();
		}

		/// <summary>
		/// Obtains an exclusive update lock on files related to this one. Until you release the
		/// lock, other Paratext processes cannot update resources against which this lock has a
		/// claim. This method waits as long as necessary to obtain the lock. If a DataUpdateLock
		/// is already in effect, the lock returned will enclose the existing DataUpdateLock.
		/// Throws an exception if a valid lock cannot be obtained for some reason in spite of the
		/// efforts that have been made.
		/// </summary>
		/// <param name="assumeDataModified">
		/// indicates whether we should always write changes when the lock is released or whether
		/// we should have the object test whether changes really exist in memory.</param>
		/// <returns>The resulting update lock</returns>
		public virtual PersistedFileLock UpdateLock(bool assumeDataModified = true)
		{
			// The loop makes 11 attempts in all, with 400 ms between them, so it waits about 4.4
			// seconds before giving up.
			for (int tries = 0; tries <= 10; tries++)
			{
				var newLock = UpdateLockInternal(assumeDataModified);
				if (newLock != null)
					return newLock;

				Thread.Sleep(400); // brief pause to allow contention releases to process
			}

			throw new InvalidOperationException("Unable to create update lock");
		}

		/// <summary>
		/// Reads (or re-reads) project data from the project folder.
		/// </summary>
		protected void Reload()
		{
			lock (syncHandle)
			{
				// Writing first while an unowned lock is pending keeps the changes that were marked
				// under that lock; ReadFromDisk then replaces the in-memory data.
				if (IsModified)
				{
					// If our data has been modified from what was read in, we need to write those modifications
					// back to disk so we don't lose them, even though our current state no longer has a write/update lock.
					WriteToDisk();
					updateLock.Release();
					updateLock = null;
				}
				ReadFromDisk();
			}
		}

		/// <summary>
		/// Gets a value indicating whether the current thread has made changes to this object that
		/// should be saved when it is released. In this process, this value is accurate.
		/// For other processes, our knowledge is based on notifications received.
		/// </summary>
		public bool IsModified
		{
			get
			{
				lock (syncHandle)
					return writeScope != null && updateLock != null && updateLock.Active && !updateLock.IsOwnedByAnyThread;
			}
		}

		/// <summary>
		/// Removes the instance of the <see cref="PersistedFile"/> associated with the specified key.
		/// </summary>
		/// <param name="cacheKey">
		/// The key of the value to remove.
		/// </param>
		protected static void RemoveFromCache(string cacheKey)
		{
			cache.RemoveKey(cacheKey);
		}

		/// <summary>
		/// Attempts to obtain an exclusive update lock. Returns null if this fails.
		/// </summary>
		/// <param name="assumeDataModified">File implementation should write out when lock is released,
		/// rather than determining whether file is actually modified while lock was held.</param>
		/// <returns></returns>
		private PersistedFileLockImpl UpdateLockInternal(bool assumeDataModified)
		{
			lock (syncHandle)
			{
				// A lock that is still active and already belongs to this thread, or to no thread,
				// is reused rather than replaced. PreventStealing then either claims it or adds a
				// nesting level.
				if (updateLock != null && updateLock.Active && !updateLock.IsOwnedByAnotherThread)
				{
					updateLock.PreventStealing();
					return updateLock;
				}
				var newLock = new PersistedFileLockImpl(writeScope, writeLock_LockRequested, assumeDataModified);
				// ObtainLock either failed or returned something other than a
				// NonStealableWriteLock. Returning null here makes UpdateLock wait and try again.
				if (!newLock.Active)
					return null;
				updateLock = newLock;
				return newLock;
			}
		}

		/// <summary>
		/// Write all the data released under the given write lock out to persistent storage.
		/// </summary>
		private void ReleaseWriteLock(bool notify)
		{
			lock (syncHandle)
			{
				// When no pending stealable lock exists there is nothing unsaved. Returning here
				// also makes repeat calls from Save and writeLock_LockRequested harmless.
				if (!IsModified)
					return;

				// Do changes shared by all subclasses. Do this before
				// clearing updateLock because Write() relies on it being set.
				WriteToDisk();

				// Prepare the update lock for releasing, save it as releasedWriteLock,
				//  then clear this.updateLock object.
				releasedWriteLock = updateLock?.PrepareForRelease();
				// Clearing the field before the release means IsModified becomes false, so a
				// Reload started by the notification will not write the data a second time.
				updateLock = null;
			}
			// The release happens outside syncHandle, so listeners that run during
			// ReleaseAndNotify can lock this file again without deadlocking.
			if (releasedWriteLock != null)
			{
				if (notify)
					releasedWriteLock.ReleaseAndNotify();
				else
					releasedWriteLock.Release();
			}
		}

		/// <summary>
		/// When another thread or process is trying to steal one of my write locks, it's best
		/// for me to release it, which opens it up for grabbing by the requestor.
		/// </summary>
		private void writeLock_LockRequested(object sender, LockRequestArgs e)
		{
			// This runs when another thread or process asks for the stealable lock. The pending
			// changes are written and the lock is released with notification.
			ReleaseWriteLock(true);
		}

		/// <summary>
		/// A bridging class between WriteLock and PersistedFileLock. This is a PersistedFileLock
		/// with some additional internal methods and properties used by PersistedFile to manage
		/// writing to the file.
		/// </summary>
		private sealed class PersistedFileLockImpl : PersistedFileLock, IDisposable
		{
			internal PersistedFileLockImpl(WriteScope scope, LockRequestHandler releaseHandler, bool assumeDataModified)
			{
				// This lock object belongs to the new instance, so it guards only this lock's own
				// fields and is not the outer file's syncHandle.
				lock (syncHandle)
				{
					fileLock = WriteLockManager.Default.ObtainLock(scope, "PersistedFileLock") as NonStealableWriteLock;
					if (fileLock == null)
						return;
					this.releaseHandler = releaseHandler;
					owningThread = Thread.CurrentThread;
					dataModified = assumeDataModified;
				}
			}

			internal bool Active
			{
				get
				{
					lock (syncHandle)
						return fileLock != null && fileLock.Active;
				}
			}

			/// <summary>
			/// Returns true if the lock is owned by a different thread than the one that created
			/// this lock.
			/// </summary>
			internal bool IsOwnedByAnotherThread
			{
				get
				{
					lock (syncHandle)
						return owningThread != null && (owningThread != Thread.CurrentThread);
				}
			}

			/// <summary>
			/// Returns true if the lock is owned by any thread.
			/// </summary>
			internal bool IsOwnedByAnyThread
			{
				get
				{
					lock (syncHandle)
						return owningThread != null;
					}
				}
			
			/// <summary>
			/// Releases the lock. Caller is responsible to make sure there are no unsaved
			/// changes to data first.
			/// </summary>
			internal WriteLock Release()
			{
				lock (syncHandle)
				{
					// Nested acquisitions leave nestingLevel above zero, and in that case nothing
					// is released and null is returned.
					if (nestingLevel == 0) // Should only do actual release when it's released as many times as it's instantiated
					{
						fileLock.Release();
						var pFileLock = fileLock;
						fileLock = null;
						owningThread = null;
						return pFileLock;
					}
				}
				return null;
			}

			/// <summary>
			/// Sets up for releasing the update lock, but does not actually release it. This allows
			/// the caller to do remaining things, then call ReleaseAndNotify() on the returned lock.
			/// </summary>
			internal WriteLock PrepareForRelease()
			{
				lock (syncHandle)
					if (nestingLevel == 0) // Should only do actual release when it's released as many times as it's instantiated
					{
						// The write lock is detached but stays held. The caller writes to disk
						// first and then releases it, with or without notification.
						var pFileLock = fileLock;
						fileLock = null;
						owningThread = null;
						return pFileLock;
					}
				return null;
			}

			/// <summary>
			/// Prepares the lock to not allow stealing without giving up its ownership.
			/// </summary>
			internal void PreventStealing()
			{
				lock (syncHandle)
				{
					if (owningThread == null)
					{
						fileLock.PreventStealing(releaseHandler);
						owningThread = Thread.CurrentThread;
					}
					else
					{
						// When this thread already owns the lock, each further UpdateLock call
						// adds one level. Dispose removes one level, so only the outermost Dispose
						// gives up ownership.
						nestingLevel++;
					}
				}
			}

			public void MarkDataModified()
			{
				lock (syncHandle)
					dataModified = true;
			}

			/// <summary>
			/// Each UpdateLock call should be matched by one Dispose.
			/// </summary>
			public void Dispose()
			{
				lock (syncHandle)
				{
					if (nestingLevel == 0)
					{
						if (dataModified)
						{
							// When the data has changed, the write lock is kept but handed back to
							// a stealable state. A later request from another thread or process
							// then runs releaseHandler, and that writes the data out before the
							// lock moves on.
							fileLock.AllowToBeStolen(releaseHandler);
							owningThread = null;
						}
						else
						{
							// When nothing changed, the write lock is released right away, so
							// nothing is written and no one is notified.
							Release();
						}
					}
					else
					{
						nestingLevel--;
					}
				}
			}

			private readonly LockRequestHandler releaseHandler;
			private NonStealableWriteLock fileLock;
			private Thread owningThread;
			private int nestingLevel;
			private bool dataModified;
			private readonly object syncHandle = new object();
		}
	}
}
