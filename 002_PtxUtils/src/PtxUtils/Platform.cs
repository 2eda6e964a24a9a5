using System;
using System.Runtime.InteropServices;

namespace PtxUtils
{
	/// <summary>
	/// Facts about the platform the library runs on.
	/// </summary>
	public static class Platform
	{
		/// <summary>
		/// True on Windows.
		/// </summary>
		public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

		/// <summary>
		/// True on Android.
		/// </summary>
		public static bool IsAndroid => OperatingSystem.IsAndroid();
	}
}
