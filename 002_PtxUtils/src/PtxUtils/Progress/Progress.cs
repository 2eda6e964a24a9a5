using System;
using System.Collections.Generic;
using System.Linq;

namespace PtxUtils.Progress
{
	/// <summary>
	/// The progress manager (<see cref="Mgr"/>): long tasks start a session here, report their
	/// steps on it, and check whether they were cancelled. Tasks are kept per thread; a task
	/// started inside another is part of it, so cancelling cancels all tasks of the thread.
	/// </summary>
	public sealed class Progress
	{
		[ThreadStatic]
		private static List<ProgressSession> tasks;
		[ThreadStatic]
		private static bool cancelPending;

		private Progress()
		{
		}

		/// <summary>
		/// The progress manager.
		/// </summary>
		public static Progress Mgr { get; } = new Progress();

		private static List<ProgressSession> Tasks => tasks ?? (tasks = new List<ProgressSession>());

		/// <summary>
		/// True when the current task (of this thread) was cancelled.
		/// </summary>
		public bool Cancelled => cancelPending || Tasks.Any(t => t.Cancelled);

		/// <summary>
		/// Cancels the tasks of this thread; without a task, the next one starts cancelled.
		/// </summary>
		public void Cancel()
		{
			if (Tasks.Count == 0)
				cancelPending = true;
			foreach (ProgressSession task in Tasks)
				task.Cancel();
		}

		/// <summary>
		/// Throws ProgressCancelledException when the current task was cancelled.
		/// </summary>
		public void EndProgressIfCancelled()
		{
			if (Cancelled)
				throw new ProgressCancelledException();
		}

		/// <summary>
		/// Starts a task of steps min to max; end it by disposing the session.
		/// </summary>
		public IProgressSession StartTask(int min, int max, string text = null)
		{
			var session = new ProgressSession(this, min, max, text);
			if (cancelPending)
			{
				session.Cancel();
				cancelPending = false;
			}
			Tasks.Add(session);
			return session;
		}

		/// <summary>
		/// Runs action on each item within one task, a step per item, stopping when the task is
		/// cancelled or action returns false.
		/// </summary>
		public void ForEach<T>(IEnumerable<T> items, Func<T, bool> action, string text)
		{
			List<T> list = items.ToList();
			using (IProgressSession session = StartTask(0, list.Count, text))
			{
				foreach (T item in list)
				{
					if (session.Cancelled || !action(item))
						break;
					session.Incr();
				}
			}
		}

		/// <summary>
		/// Runs action on each item within one task, a step per item, giving it the session (to
		/// set its text); stops when the task is cancelled.
		/// </summary>
		public void ForEach<T>(IEnumerable<T> items, Action<IProgressSession, T> action)
		{
			List<T> list = items.ToList();
			using (IProgressSession session = StartTask(0, list.Count))
			{
				foreach (T item in list)
				{
					if (session.Cancelled)
						break;
					action(session, item);
					session.Incr();
				}
			}
		}

		internal void End(ProgressSession session)
		{
			// Sessions are ended on the thread that started them.
			Tasks.Remove(session);
		}
	}
}
