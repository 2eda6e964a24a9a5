// Stand-in for the Icu library (icu.net, not available here): only the configuration calls this project makes, written from its callers.
using System.Diagnostics;

namespace Icu
{
	/// <summary>
	/// Configures where and which native ICU is used. No native ICU is loaded here: .NET's own
	/// globalization does the Unicode work, so these calls only record the configuration.
	/// </summary>
	public static class Wrapper
	{
		private static string preferredDirectory;
		private static int minVersion;
		private static int maxVersion = -1;
		private static bool initialized;

		/// <summary>
		/// Sets the folder searched first for the native ICU libraries.
		/// </summary>
		public static void SetPreferredIcu4cDirectory(string directory)
		{
			preferredDirectory = directory;
		}

		/// <summary>
		/// Limits the ICU versions accepted to minVersion..maxVersion; -1 as maxVersion means
		/// "minVersion only".
		/// </summary>
		public static void ConfineIcuVersions(int minIcuVersion, int maxIcuVersion)
		{
			minVersion = minIcuVersion;
			maxVersion = maxIcuVersion;
		}

		/// <summary>
		/// Initializes ICU; later calls do nothing.
		/// </summary>
		public static void Init()
		{
			if (initialized)
				return;
			initialized = true;
			Trace.TraceInformation("ICU stand-in initialized (preferred folder '{0}', versions {1}..{2}); .NET globalization is used.",
				preferredDirectory, minVersion, maxVersion < 0 ? minVersion : maxVersion);
		}
	}
}
