// Stand-in for the SIL.PlatformUtilities library (not available here): only the members this project calls, written from its callers.
using System;
using System.Runtime.InteropServices;

namespace SIL.PlatformUtilities
{
	/// <summary>
	/// Which operating system and runtime the program runs on.
	/// </summary>
	public static class Platform
	{
		/// <summary>
		/// True on Windows.
		/// </summary>
		public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

		/// <summary>
		/// True on Linux.
		/// </summary>
		public static bool IsLinux => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

		/// <summary>
		/// True on macOS.
		/// </summary>
		public static bool IsMac => RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

		/// <summary>
		/// True when running on the Mono runtime (never on .NET).
		/// </summary>
		public static bool IsMono => Type.GetType("Mono.Runtime") != null;
	}
}
