/*
 * Wraps a data WriteLock in the plugin lock interface, adding to one scope the changes a plugin
 * reports so they can be sent as a single notification. ObtainLock gets the lock from the default
 * manager and connects the manager's release request to the plugin's callback. SetDataModified
 * widens the recorded scope. SendNotifications sends that scope while keeping the lock, and
 * Dispose releases the lock, notifying with any scope still pending.
 */
using System;
namespace Paratext.Data.Plugins {
    internal class WriteLockWrapper : global::Paratext.PluginInterfaces.IWriteLock {
        public Paratext.Data.WriteLock Lock { get; private set; }
        private Paratext.Data.WriteScope scopeOfChanges;
        #region Methods
        public static Paratext.Data.Plugins.WriteLockWrapper ObtainLock(PluginInterfaces.IPluginObject obj, WriteScope scope, System.Action<global::Paratext.PluginInterfaces.IWriteLock> releaseRequested) {
            System.Action deferredReleaseRequest = null;
            // The lambda reads deferredReleaseRequest only when the manager calls it, so it runs
            // the delegate assigned below, once the wrapper exists.
            var writeLock = WriteLockManager.Default.ObtainLock(scope, obj == null ? "A Plugin" : PluginUtils.PluginInfoProvider.GetPluginUniquePathKey(obj), (s, e) => deferredReleaseRequest());
            if (writeLock == null) {
                return null;
            }
            var wrapper = new WriteLockWrapper(writeLock);
            
            // The plugin gets the first chance to respond. If it has not disposed the wrapper
            // itself, the lock is released here.
            deferredReleaseRequest = () => {
                releaseRequested(wrapper);
                if (wrapper.Lock != null) {
                    wrapper.Dispose();
                }
            };
            return wrapper;
        }
        private WriteLockWrapper(Paratext.Data.WriteLock writeLock) {
            Lock = writeLock ?? throw new System.ArgumentNullException(nameof(writeLock));
        }
        public void SetDataModified(Paratext.Data.WriteScope scope) {
            if (Lock == null) {
                throw new System.ObjectDisposedException("WriteLock");
            }
            if (!Lock.Scope.Contains (scope)) {
                throw new System.ArgumentOutOfRangeException (nameof (scope), scope, "Scope not contained in the locked scope.");
            }
            // The first change sets the scope. A later scope that is not already inside it
            // replaces it with the smallest container holding both, so one notification covers
            // every change.
            if (scopeOfChanges == null) {
                scopeOfChanges = scope;
            } else if (!scopeOfChanges.Contains(scope)) {
                scopeOfChanges = WriteScope.SmallestCommonContainer(scope, scopeOfChanges);
            }
        }
        public void Dispose() {
            VerifyActive();
            var wrappedLock = Lock; // We need a reference to the lock when calling
            // Notify or Release so that we're not locking a null object. Setting 
            // Lock to null allows us to signal this object should no longer be used.
            Lock = null;

            if (scopeOfChanges != null) {
                wrappedLock.ReleaseAndNotify (scopeOfChanges);
                scopeOfChanges = null;
            } else {
                wrappedLock.Release();
            }
        }
        public void SendNotifications()
        {
            VerifyActive ();
            if (scopeOfChanges != null) {
                var scope = scopeOfChanges;
                // The scope is cleared before notifying, so changes made after this start a new
                // scope.
                scopeOfChanges = null;
                Lock.NotifyChange(scope);
            }
        }
        public void VerifyActive()
        {
            if (Lock == null) {
                throw new global::Paratext.PluginInterfaces.ParatextPluginException (new ObjectDisposedException ("WriteLock"));
            }
            if (!Lock.Active) {
                throw new System.InvalidOperationException ("WriteLock is not active");
            }
        }
        #endregion Methods
    }
}
