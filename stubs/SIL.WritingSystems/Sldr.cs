// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.
using System;
using System.Diagnostics;

namespace SIL.WritingSystems
{
	/// <summary>
	/// Configuration of the SLDR, SIL's online store of LDML files. This stand-in never goes
	/// online: initializing it only records the setting.
	/// </summary>
	public static class Sldr
	{
		private static bool offline;

		/// <summary>
		/// True once <see cref="Initialize"/> has run.
		/// </summary>
		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// Initializes the SLDR, offline or not; it may be done once per process.
		/// </summary>
		public static void Initialize(bool offlineMode)
		{
			if (IsInitialized)
				throw new InvalidOperationException("The SLDR is already initialized.");
			offline = offlineMode;
			IsInitialized = true;
			Trace.TraceInformation("SLDR stand-in initialized (offline mode {0}); it never goes online.", offline);
		}
	}
}
