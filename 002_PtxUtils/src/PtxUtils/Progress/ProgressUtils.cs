using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PtxUtils.Progress
{
	/// <summary>
	/// Running work with progress and on other threads. This library has no UI thread: work
	/// "for the UI thread" runs through the current synchronization context when there is one,
	/// else at once (Invoke) or on the thread pool (InvokeLater).
	/// </summary>
	public static class ProgressUtils
	{
		/// <summary>
		/// Runs the action as a task titled title, on this thread, and waits for it. Exceptions
		/// from the action go to the caller; a task cancelled meanwhile ends with
		/// ProgressCancelledException.
		/// </summary>
		/// <param name="title">What the task does.</param>
		/// <param name="cancelMode">Whether a user may cancel the task.</param>
		/// <param name="action">The work.</param>
		/// <param name="showImmediately">Whether a UI would show progress at once (not used).</param>
		public static void Execute(string title, CancelModes cancelMode, Action action, bool showImmediately)
		{
			using (IProgressSession session = Progress.Mgr.StartTask(0, 1, title))
			{
				session.AllowAbort = cancelMode != CancelModes.None;
				action();
				Progress.Mgr.EndProgressIfCancelled();
			}
		}

		/// <summary>
		/// Runs the action on the UI thread and waits for it (here: through the current
		/// synchronization context if any, else at once).
		/// </summary>
		public static void InvokeOnUIThread(Action action)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			if (context != null)
				context.Send(_ => action(), null);
			else
				action();
		}

		/// <summary>
		/// Queues the action to run later on the UI thread (here: posted to the current
		/// synchronization context if any, else to the thread pool). Exceptions from it are
		/// written to the trace.
		/// </summary>
		public static void InvokeLaterOnUIThread(Action action)
		{
			SynchronizationContext context = SynchronizationContext.Current;
			if (context != null)
				context.Post(_ => ErrorUtils.IgnoreErrors("Work queued for later", action), null);
			else
				ThreadPool.QueueUserWorkItem(_ => ErrorUtils.IgnoreErrors("Work queued for later", action));
		}

		/// <summary>
		/// Runs the action on each item on several threads and waits for all. An exception from
		/// any goes to the caller (the first, when there are several).
		/// </summary>
		public static void RunInParallel<T>(IEnumerable<T> items, Action<T> action)
		{
			try
			{
				Parallel.ForEach(items, action);
			}
			catch (AggregateException e) when (e.InnerExceptions.Count > 0)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerExceptions[0]).Throw();
			}
		}
	}
}
