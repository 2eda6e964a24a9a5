using System.Diagnostics;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Times the steps of a long computation: each mark traces the time since the previous mark.
	/// </summary>
	public static class Profiling
	{
		private static readonly Stopwatch stopwatch = Stopwatch.StartNew();

		/// <summary>
		/// Ends a step (named by <paramref name="label"/>, if given) and starts the next; the time
		/// of a named step goes to the trace.
		/// </summary>
		public static void Mark(string label = null)
		{
			lock (stopwatch)
			{
				if (label != null)
					Trace.WriteLine($"{label}: {stopwatch.ElapsedMilliseconds} ms");
				stopwatch.Restart();
			}
		}
	}
}
