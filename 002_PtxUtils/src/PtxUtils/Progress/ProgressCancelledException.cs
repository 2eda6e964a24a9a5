using System;

namespace PtxUtils.Progress
{
	/// <summary>
	/// Thrown to end a task whose progress was cancelled.
	/// </summary>
	public class ProgressCancelledException : Exception
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public ProgressCancelledException() : base("The task was cancelled.")
		{
		}
	}
}
