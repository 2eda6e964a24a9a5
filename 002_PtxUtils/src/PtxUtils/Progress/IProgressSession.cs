using System;

namespace PtxUtils.Progress
{
	/// <summary>
	/// Progress session interface to use in foreground method is LongTaskStatus.ForegroundProcess()
	/// </summary>
	public interface IProgressSession : IProgressSessionBase, IDisposable
	{
		/// <summary>
		/// Set the total number of steps in the long task, later to be
		/// incremented one step at a time with successive Incr calls. If the
		/// process completes before hitting the total then the display bar will
		/// be set to 100% when he call returns to LongTaskStatus
		/// </summary>
		int Value { get; set; }

		/// <summary>
		/// Increment the the progress bar to the next value and change the text
		/// shown above the progress bar. Alternatively, the you can just
		/// increment by the number of steps the task has been completed.
		/// Progress continues until Incr has been called with a positive argument
		/// equal to the step total. Note to implementers: use the Value property
		/// to determine the total number of steps.
		/// </summary>
		/// <param name="val">Number of steps completed, or -1 to increment to next step</param>
		void Incr(int val = -1);
	}
}
