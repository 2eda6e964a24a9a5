using System;

namespace PtxUtils.Progress
{
	/// <summary>
	/// State shared by progress sessions. Cancelled reports a request from the user; the work
	/// itself must check it and stop.
	/// </summary>
	public interface IProgressSessionBase : IDisposable
	{
		/// <summary>
		/// True if progress dialog has Abort button enabled; false if it doesn't
		/// </summary>
		bool AllowAbort { get; set; }
		/// <summary>
		/// True when the user has requested cancellation by clicking Abort button
		/// </summary>
		bool Cancelled { get; }

		/// <summary>
		/// The initial text displayed on the progress dialog. Also, the text
		/// that is displayed on the progress dialog if the process completes
		/// without calling <c>IProgressSession.Incr</c> to set a different
		/// text string or <c>IProgressSession.Text</c> to explicitly set one.
		/// </summary>
		string Text { get; set; }
	}
}
