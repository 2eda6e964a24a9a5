namespace PtxUtils.Progress
{
	/// <summary>
	/// One task of the progress manager: its text, steps and whether it was cancelled. Ending
	/// (Dispose) takes it off the manager's tasks of this thread.
	/// </summary>
	internal sealed class ProgressSession : IProgressSession
	{
		private readonly Progress manager;
		private bool cancelled;

		internal ProgressSession(Progress manager, int min, int max, string text)
		{
			this.manager = manager;
			Min = min;
			Max = max;
			Value = min;
			Text = text;
		}

		internal int Min { get; }

		internal int Max { get; }

		/// <summary>
		/// The current step.
		/// </summary>
		public int Value { get; set; }

		/// <summary>
		/// Text describing the work.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Whether a user may cancel the task.
		/// </summary>
		public bool AllowAbort { get; set; } = true;

		/// <summary>
		/// True once the task was cancelled.
		/// </summary>
		public bool Cancelled => cancelled;

		internal void Cancel()
		{
			cancelled = true;
		}

		/// <summary>
		/// One step further (val negative), or val steps further.
		/// </summary>
		public void Incr(int val)
		{
			Value += val < 0 ? 1 : val;
			if (Max > Min && Value > Max)
				Value = Max;
		}

		/// <summary>
		/// Ends the task.
		/// </summary>
		public void Dispose()
		{
			manager.End(this);
		}
	}
}
