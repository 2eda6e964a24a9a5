using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using PtxUtils;

namespace Paratext.Data
{
    /// <summary>
    /// WriteLockManager is a lightweight alternative to Global Mutex.
    /// The main motivation was to achieve safe starting/embedding of Paratext during installation,
    /// however Global mutex was so heavy that it resulted in poor Paratext performance. It was
    /// also not fair, so if one thread tried to make multiple repeated Global mutex locks in a
    /// loop, other threads starved.
    ///
    /// Instead the WriteLockManager is a collection of write locks for specific scopes of the data.
    /// While any lock is active there must be no overlap between this lock and any other lock.
    /// A lock request of a conflicting lock triggers a 'LockRequest' on the active lock, which
    /// as can refuse the request, but in most cases simply releases its lock and notifies
    /// listeners of the change through NotifyChange (and NotifyChange(WriteScope scope)) and
    /// Release or ReleaseAndNotify(WriteScope scope).
    ///
    /// Actual locks are WriteLock(WriteScope scope).
    ///
    /// WriteScopes are made up of a (relative) filepath, with each path component separated by a '/'.
    /// Two WriteScopes overlap (OverLaps) when one WriteScope contains all path components of the other
    /// WriteScope, e.g. the WriteScope "projects/PTX/data/*" contains all of PTX's project files,
    /// including the NBL. Therefore this scope and its contained scopes can not overlap with other
    /// scopes and locks.
    /// </summary>
    public class WriteLockManager
    {
        public enum ListenerScopeTypes
        {
            Overlaps = 0,
            Contains = 1
        }

        /// <summary>
        /// Process-wide instance; XmlProjectScrText.ObtainLock always goes through it, so locks
        /// taken elsewhere on another instance would not conflict with those.
        /// </summary>
        public static WriteLockManager Default = new WriteLockManager();

        /// <summary>
        /// Holds one registered listener, either strongly or as a weak target plus method, so a
        /// weakly registered listener does not keep its target alive.
        /// </summary>
        private sealed class ChangeListener
        {
            /// <summary>
            /// Resolved by name at run time so this assembly has no compile-time dependency on
            /// Windows Forms; stays null where that assembly cannot be loaded, which turns
            /// disposed-control checks off.
            /// </summary>
            private static readonly Type controlType = Type.GetType(
                "System.Windows.Forms.Control," + " System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
            private static readonly PropertyInfo isDisposedProperty = controlType // maybe null
                ?.GetProperty("IsDisposed");

            private readonly ChangeListenerDelegate strongListener;
            private readonly WeakReference weakListenerTarget;
            private readonly MethodInfo weakListenerMethod;

            public readonly bool NotifyBeforeRelease;
            public readonly int Priority;
            public readonly WriteScope Scope;
            public readonly ListenerScopeTypes ListenerScopeType;

            public ChangeListener(
                ChangeListenerDelegate listener,
                bool weakRef,
                WriteScope scope,
                ListenerScopeTypes listenerScopeType,
                int priority,
                bool notifyBeforeRelease)
            {
                Scope = scope;
                ListenerScopeType = listenerScopeType;
                Priority = priority;
                NotifyBeforeRelease = notifyBeforeRelease;
                if (weakRef)
                {
                    // A static method has no target to hold weakly, so a weak registration of it
                    // could never be collected or detected as gone.
                    if (listener.Target == null)
                        throw new ArgumentException("Weak reference on static delegate");

                    weakListenerTarget = new WeakReference(listener.Target);
                    weakListenerMethod = listener.Method;
                }
                else
                {
                    strongListener = listener;
                }
            }

            public ChangeListenerDelegate Listener
            {
                get
                {
                    if (strongListener != null)
                        return strongListener;

                    // Read the target once into a local so the returned delegate keeps it alive
                    // for the duration of the call.
                    object target = weakListenerTarget.Target;
                    if (target == null || IsDisposedControl(target))
                        return null;

                    // A new wrapper delegate is built on every read, so it never equals the
                    // registered delegate; matching must go through IsMatchingListener.
                    return
                        (l, s) =>
                        {
                            // Checked again at invocation because the control may be disposed
                            // between fetching the delegate and calling it.
                            if (!IsDisposedControl(target))
                                weakListenerMethod.Invoke(target, new object[] { l, s });
                        };
                }
            }

            /// <summary>
            /// A weak listener matches when target and method are equal, because the caller's
            /// delegate is a different instance from anything stored.
            /// </summary>
            public bool IsMatchingListener(ChangeListenerDelegate otherListener)
            {
                if (otherListener == null)
                    return false;

                if (strongListener != null && strongListener.Equals(otherListener))
                    return true;

                return weakListenerTarget != null
                        && Equals(otherListener.Target, weakListenerTarget.Target)
                        && Equals(otherListener.Method, weakListenerMethod);
            }

            public override string ToString()
            {
                // Only meaningful for weak listeners; for a strong one both fields are null.
                return "Target: " + weakListenerTarget.Target
                    + "; Method: " + weakListenerMethod;
            }

            /// <summary>
            /// False for anything that is not a Windows Forms control, including when Windows Forms
            /// is unavailable.
            /// </summary>
            private static bool IsDisposedControl(object obj)
            {
                if (controlType == null || !controlType.IsInstanceOfType(obj))
                    return false;

                object value = isDisposedProperty.GetValue(obj);
                return value is bool && (bool)value;
            }
        }

        /// <summary>
        /// 19 retries at 400 ms wait about 7.6 s in total; together with the first attempt that is
        /// 20 tries.
        /// </summary>
        public static int MaxRetries = 19; // 8sec total, but per retry only 400ms
        public const int timeToWaitBetweenRetries = 400; // ms;

        public static readonly BooleanSwitch ExhaustiveDebugging = new BooleanSwitch(
            "WriteLockManagerExhaustiveDebugging",
            "Enable to debug locking");

        private readonly List<WeakReference> locks = new List<WeakReference>();
        private readonly List<ChangeListener> listeners = new List<ChangeListener>();

        internal WriteLockManager() { }

        /// <summary>
        /// Returns null after the retries run out, on user cancel, on permanent failure, or at once
        /// when quickFailDuringPrereleaseNotify is set and the holder is busy notifying before
        /// release. A lockRequestHandler makes the lock stealable; without one the lock refuses
        /// release requests until Release or AllowToBeStolen.
        /// </summary>
        public WriteLock ObtainLock(
            WriteScope scope,
            string requester = "",
            LockRequestHandler lockRequestHandler = null,
            bool quickFailDuringPrereleaseNotify = false)
        {
            bool stealable = lockRequestHandler != null;

            int retries = 0;
            WriteLock obtainedLock;
            LockRequestResult result;
            // UserCancelled and PermanentFailure end the loop without retrying, so a null return
            // does not always mean the retries were used up.
            while ((obtainedLock = TryObtainLock(scope, requester, stealable, lockRequestHandler, out result)) == null
                && result != LockRequestResult.UserCancelled && result != LockRequestResult.PermanentFailure)
            {
                if (quickFailDuringPrereleaseNotify && result == LockRequestResult.DoingPrereleaseNotify)
                    return null;

                if (retries < MaxRetries)
                {
                    Trace.TraceInformation("Waiting for lock on {0}.", scope);

                    // Sleeping here isn't ideal, and we acquired the lock we were supposed to
                    // a long time ago, but we might be able to acquire the lock if whatever
                    // other process is writing finishes up soon.
                    Thread.Sleep(timeToWaitBetweenRetries);
                    retries += 1;
                }
                else
                {
                    Debug.Assert(result == LockRequestResult.Failed,
                        "Claim the lock failed due to a lock being held or a failed request.");
                    Trace.TraceInformation("Failed to obtain lock on {0}.", scope);
                    ErrorUtils.LogStackTrace("WriteLockManager: ObtainLock Failed");
                    return null;
                }
            }

            return obtainedLock;
        }

        public void AddChangeListener(
            ChangeListenerDelegate listener,
            bool weakRef,
            WriteScope scope,
            ListenerScopeTypes listenerScopeType,
            bool notifyBeforeRelease = false)
        {
            // Plain listeners get priority 0; listeners with higher priority are notified first.
            AddPriorityChangeListener(listener, weakRef, scope, listenerScopeType, 0, notifyBeforeRelease);
        }

        public void AddPriorityChangeListener(
            ChangeListenerDelegate listener,
            bool weakRef,
            WriteScope scope,
            ListenerScopeTypes listenerScopeType,
            int priority,
            bool notifyBeforeRelease = false)
        {
            lock (listeners)
            {
                listeners.Add(new ChangeListener(listener, weakRef, scope, listenerScopeType, priority, notifyBeforeRelease));
                // Each addition also prunes weak listeners whose target has been collected or is a
                // disposed control, so the list does not grow without bound.
                listeners.RemoveAll(l => l.Listener == null);
            }
        }

        public void RemoveChangeListener(ChangeListenerDelegate listener)
        {
            lock (listeners)
            {
                listeners.RemoveAll(l => l.IsMatchingListener(listener));
                listeners.RemoveAll(l => l.Listener == null);
            }
        }

        /// <summary>
        /// Moves an active lock to a scope that overlaps its current one, asking other overlapping
        /// holders to release first. The lock being changed is skipped when checking for conflicts,
        /// so it cannot block itself.
        /// </summary>
        public bool ChangeScope(WriteLock lck, WriteScope newScope, string requester)
        {
            // Note that this method may get the locks list lock & request lock inside-out
            // Ie obtain locks list lock, and then try to grab request lock, which can fail due to another thread waiting for locks lock in locks.RemoveWhere.
            // However this race seems inconsequential, since in either path the locks list lock gets updated, but with a different result.
            // In the worst case the dirty message delivery timeout has to wait, but this is a rare case full of race conditions and retries.

            if (requester != "")
                requester = " by " + requester;

            string traceInfo = "Scope change requested" + requester + " from " + lck.Scope + " to " + newScope + ";";

            // Overlap is required so a lock can only widen or narrow along its own path, never
            // jump to an unrelated scope.
            Trace.Assert(lck.Scope.Overlaps(newScope), "The scopes must overlap.");

            List<WeakReference> removedLocks = new List<WeakReference>();
            try
            {
                Trace.Assert(lck.Active, "The existing lock must be active.");

                LockRequestResult reqResult = RetryableRequestLockReleases(lck, newScope, ref traceInfo, out removedLocks);
                if (reqResult != LockRequestResult.Success)
                    return false;

                // Between the release round and taking the list lock another thread may have
                // created a conflicting lock, so availability is checked again under the lock.
                lock (locks)
                {
                    if (!LockAvailable(lck, newScope, ref traceInfo))
                        return false;

                    ((SimpleWriteLock)lck).Scope = newScope;
                    traceInfo += " (created);";

                    return true;
                }
            }
            finally
            {
                // Dead or inactive entries found during the release round are pruned whatever the
                // outcome, including an early return or an exception.
                lock (locks)
                {
                    foreach (WeakReference removed in removedLocks)
                        locks.Remove(removed);
                }
                Trace.TraceInformation("{0}", traceInfo);
                if (ExhaustiveDebugging.Enabled)
                    ErrorUtils.LogStackTrace("WriteLockManager: ChangeScope");
            }
        }

        /// <summary>
        /// Tells the listeners that the data of <paramref name="scope"/> changed, as the release of
        /// a lock on it does; nothing when an active lock overlaps it, since its release tells them.
        /// </summary>
        internal void NotifyChange(WriteScope scope)
        {
            if (!LockedCopyLocks().Any(r => r.Target is SimpleWriteLock other && other.Active && other.Scope.Overlaps(scope)))
                new SimpleWriteLock(this, scope).ReleaseAndNotify();
        }

        private WriteLock TryObtainLock(
            WriteScope scope,
            string requester,
            bool stealable,
            LockRequestHandler lockRequestHandler,
            out LockRequestResult lockResult)
        {
            // Note that this method may get the locks list lock & request lock inside-out
            // Ie obtain locks list lock, and then try to grab request lock, which can fail due to another thread waiting for locks lock in locks.RemoveWhere.
            // However this race seems inconsequential, since in either path the locks list lock gets updated, but with a different result.
            // In the worst case the dirty message delivery timeout has to wait, but this is a rare case full of race conditions and retries.

            if (requester != "")
                requester = " by " + requester;
            string traceInfo = "Lock requested" + requester + ": " + scope + ";";

            List<WeakReference> removedLocks = new List<WeakReference>();
            try
            {
                // Holders are asked to release outside the locks-list lock, because their handlers
                // may run arbitrary code, including taking other locks.
                lockResult = RetryableRequestLockReleases(null, scope, ref traceInfo, out removedLocks);
                if (lockResult != LockRequestResult.Success)
                    return null;

                lock (locks)
                {
                    if (!LockAvailable(null, scope, ref traceInfo))
                        return null; // not successful

                    // Without a handler the lock is non-stealable and refuses release requests
                    // until its owner allows it or releases it.
                    SimpleWriteLock writeLock = stealable ?
                                new SimpleWriteLock(this, scope) : new SimpleNonStealableWriteLock(this, scope);

                    if (lockRequestHandler != null)
                        writeLock.LockRequested += lockRequestHandler;

                    // Only a weak reference is kept, so a lock dropped without Release is
                    // collected and then pruned as dead instead of blocking forever.
                    locks.Add(new WeakReference(writeLock));
                    traceInfo += " (created);";

                    return writeLock;
                }
            }
            finally
            {
                lock (locks)
                {
                    foreach (WeakReference removed in removedLocks)
                        locks.Remove(removed);
                }
                Trace.TraceInformation("{0}", traceInfo);
                if (ExhaustiveDebugging.Enabled)
                    ErrorUtils.LogStackTrace("WriteLockManager: ObtainLock");
            }
        }

        /// <summary>
        /// The listeners are copied under the list lock and called outside it, so a callback can
        /// add or remove listeners without deadlock. Priorities are negated so the highest priority
        /// is called first.
        /// </summary>
        private void NotifyChangeListeners(WriteLock lck, WriteScope writeScope, Func<ChangeListener, bool> releaseCondition)
        {
            List<ChangeListener> notifyListeners;
            lock (listeners)
            {
                notifyListeners = listeners.Where(releaseCondition)
                    .OrderBy(cl => -cl.Priority)
                    .ToList();
            }
            // Overlaps listeners fire for any overlap with the lock's scope; Contains listeners
            // fire only when the lock's scope contains theirs. The test uses the lock's whole
            // scope, not the narrower writeScope.
            foreach (ChangeListener listener in notifyListeners)
                if ((listener.ListenerScopeType == ListenerScopeTypes.Overlaps && listener.Scope.Overlaps(lck.Scope)) ||
                    (listener.ListenerScopeType == ListenerScopeTypes.Contains && lck.Scope.Contains(listener.Scope)))
                    listener.Listener?.Invoke(lck, writeScope);
        }

        private List<WeakReference> LockedCopyLocks()
        {
            lock (locks)
            {
                return locks.ToList();
            }
        }

        /// <summary>
        /// Repeats the release round until one pass finds no overlapping active holder, because
        /// releasing one lock can let others be created meanwhile.
        /// </summary>
        private LockRequestResult RetryableRequestLockReleases(WriteLock lck, WriteScope newScope,
            ref string traceInfo, out List<WeakReference> removedLocks)
        {
            bool retryNeeded;
            LockRequestResult result;
            do
            {
                result = RequestLockReleases(LockedCopyLocks(), lck, newScope, ref traceInfo, out removedLocks,
                    out retryNeeded);
            } while (retryNeeded);
            return result;
        }

        private static LockRequestResult RequestLockReleases(List<WeakReference> locks, WriteLock lck, WriteScope newScope,
            ref string traceInfo, out List<WeakReference> removedLocks, out bool retryNeeded)
        {
            removedLocks = new List<WeakReference>();
            retryNeeded = false;
            foreach (WeakReference reference in locks)
            {
                // The lock that is changing scope is skipped; when a new lock is obtained lck is
                // null, so only collected entries match here and they have no lock to release.
                if (reference.Target == lck)
                    continue;
                SimpleWriteLock other = reference.Target as SimpleWriteLock;
                if (other == null || !other.Active)
                {
                    removedLocks.Add(reference);
                    continue;
                }
                if (newScope.Overlaps(other.Scope))
                {
                    traceInfo += " Lock held: " + other.Scope;
                    LockRequestResult requestResult = other.RequestLock();
                    if (requestResult != LockRequestResult.Success)
                    {
                        traceInfo += " (not released);";
                        return requestResult;
                    }
                    traceInfo += " (released);";
                    // A success only means that holder released; the snapshot may be stale, so
                    // another full pass is needed to confirm no conflict is left.
                    retryNeeded = true;
                }
            }
            return LockRequestResult.Success;
        }

        /// <summary>
        /// Must be called while holding the locks list; unlike RequestLockReleases it never asks
        /// holders to release, it only reports a conflict.
        /// </summary>
        private bool LockAvailable(WriteLock lck, WriteScope newScope, ref string traceInfo)
        {
            foreach (WeakReference reference in locks)
            {
                if (reference.Target == lck)
                    continue;
                if (reference.Target is SimpleWriteLock other && other.Active && newScope.Overlaps(other.Scope))
                {
                    traceInfo += " Lock held: " + other.Scope + " (release not requested)";
                    return false;
                }
            }
            return true;
        }

        private class SimpleWriteLock : WriteLock
        {
            private readonly WriteLockManager manager;
            private WriteScope scope;
            private bool active;
            private bool doingPrereleaseNotify;
            private readonly object requestLock = new object();

            public SimpleWriteLock(WriteLockManager manager, WriteScope scope)
            {
                this.manager = manager;
                this.scope = scope;
                active = true;
            }

            public void NotifyChange()
            {
                NotifyChange(scope);
            }

            public void NotifyChange(WriteScope writeScope)
            {
                NotifyChange(writeScope, all);
            }

            private void NotifyChange(WriteScope writeScope, Func<ChangeListener, bool> releaseCondition)
            {
                // Notifications are limited to scopes inside the lock, so listeners never hear
                // about changes the writer could not have made.
                if (!scope.Contains(writeScope))
                    throw new ArgumentException($"writeScope : Scope ({writeScope}) is outside of lock ({scope})");

                manager.NotifyChangeListeners(this, writeScope, releaseCondition);
            }

            /// <summary>
            /// Listeners registered with NotifyBeforeRelease are called while the lock is still
            /// held; all others are called after it is released, so they can take their own locks.
            /// </summary>
            public void ReleaseAndNotify(WriteScope subscope = null)
            {
                if (subscope == null)
                    subscope = scope;

                // This won't work if there are multiple peculiar changelisteners though, listening to things in NotifyBeforeRelease mode and later dirtying other stuff that is then not NotifyBeforeRelease.
                // It doesn't ruin releasing the lock, but after releasing the lock notifies are not done.
                doingPrereleaseNotify = true;
                // While this flag is set a refused steal request is reported as
                // DoingPrereleaseNotify, so ObtainLock callers can choose to give up rather than
                // wait.
                NotifyChange(subscope, isBeforeRelease);
                doingPrereleaseNotify = false;
                Release();
                NotifyChange(subscope, isAfterRelease);
            }

            public virtual void Release()
            {
                active = false;
            }

            public event LockRequestHandler LockRequested;

            internal LockRequestResult RequestLock()
            {
                bool requestLocked = false;
                try
                {
                    // A non-blocking try: when another thread is already requesting this lock the
                    // request fails at once instead of waiting, which avoids deadlock between the
                    // two lock orders.
                    Monitor.TryEnter(requestLock, ref requestLocked);
                    if (!requestLocked)
                        return LockRequestResult.Failed;

                    LockRequestArgs requestArgs = new LockRequestArgs();

                    // With no handler the default result is kept; this lock releases only when
                    // that result is Success.
                    if (LockRequested != null)
                        LockRequested(this, requestArgs);

                    if (requestArgs.LockResult != LockRequestResult.Success)
                    {
                        if (requestArgs.LockResult == LockRequestResult.Failed && doingPrereleaseNotify)
                            return LockRequestResult.DoingPrereleaseNotify;
                        return requestArgs.LockResult;
                    }

                    Release();
                    return LockRequestResult.Success;
                }
                finally
                {
                    if (requestLocked)
                        Monitor.Exit(requestLock);
                }
            }

            /// <summary>
            /// Throws unless the lock both covers the given book and chapter and is still active.
            /// </summary>
            public void VerifyTextLock(ScrText scrText, int bookNum, int chapterNum)
            {
                WriteScope txtScope = WriteScope.ProjectText(scrText, bookNum, chapterNum);
                if (!Scope.Contains(txtScope))
                    throw new ArgumentException($"Writelock scope ({Scope}) needs to contain new scope ({txtScope}).");
                if (!Active)
                    throw new ArgumentException($"The {Scope} writelock needs to be active.");
            }

            public WriteScope Scope
            {
                get { return scope; }
                internal set { scope = value; }
            }

            public bool Active
            {
                get { return active; }
            }

            private static bool isBeforeRelease(ChangeListener cl)
            {
                return cl.NotifyBeforeRelease;
            }

            private static bool isAfterRelease(ChangeListener cl)
            {
                return !cl.NotifyBeforeRelease;
            }

            private static bool all(ChangeListener cl)
            {
                return true;
            }
        }

        private sealed class SimpleNonStealableWriteLock : SimpleWriteLock, NonStealableWriteLock
        {
            /// <summary>
            /// Set by Release as well, so a lock that has already been released never refuses a
            /// steal request.
            /// </summary>
            private bool safeToSteal;

            public SimpleNonStealableWriteLock(WriteLockManager manager, WriteScope scope) : base(manager, scope)
            {
                LockRequested += writeLock_LockRequested;
            }

            public override void Release()
            {
                safeToSteal = true;
                base.Release();
            }

            /// <summary>
            /// Swaps the refusing handler for releaseHandler; PreventStealing must get the same
            /// handler for the swap to undo.
            /// </summary>
            public void AllowToBeStolen(LockRequestHandler releaseHandler)
            {
                safeToSteal = true;
                LockRequested -= writeLock_LockRequested;
                LockRequested += releaseHandler;
            }

            public void PreventStealing(LockRequestHandler releaseHandler)
            {
                safeToSteal = false;
                LockRequested -= releaseHandler;
                LockRequested += writeLock_LockRequested;
            }

            private void writeLock_LockRequested(object sender, LockRequestArgs e)
            {
                if (!safeToSteal)
                    e.LockResult = LockRequestResult.Failed;
            }
        }
    }
}
