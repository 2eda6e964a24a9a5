using System;

namespace PtxUtils.Progress
{
	/// <summary>
	/// Interface for controlled progress where the total number of steps is not known in advance
	/// </summary>
	public interface IIndefiniteProgressSession : IProgressSessionBase, IDisposable
	{
		/// <summary>
		/// Increment by one step
		/// </summary>
		void Incr();
	}
}
