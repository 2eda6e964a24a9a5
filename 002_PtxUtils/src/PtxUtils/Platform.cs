using System;
using System.IO;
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
		/// True on Linux.
		/// </summary>
		public static bool IsLinux => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

		/// <summary>
		/// True on Android.
		/// </summary>
		public static bool IsAndroid => OperatingSystem.IsAndroid();

		/// <summary>
		/// True on iOS.
		/// </summary>
		public static bool IsIos => OperatingSystem.IsIOS();

		/// <summary>
		/// True when running on Mono (never on .NET).
		/// </summary>
		public static bool IsMono => Type.GetType("Mono.Runtime") != null;

		/// <summary>
		/// 64 for a 64-bit process, 32 otherwise.
		/// </summary>
		public static int ApplicationArchitecture => Environment.Is64BitProcess ? 64 : 32;

		/// <summary>
		/// The folder the application's files are in.
		/// </summary>
		public static string BaseDirectory => AppContext.BaseDirectory;

		/// <summary>
		/// Name of this computer.
		/// </summary>
		public static string ComputerName => Environment.MachineName;

		/// <summary>
		/// Description of the operating system and its version.
		/// </summary>
		public static string RealVersionString => RuntimeInformation.OSDescription;

		/// <summary>
		/// Architecture of the operating system, e.g. "X64".
		/// </summary>
		public static string OSArchitectureString => RuntimeInformation.OSArchitecture.ToString();

		/// <summary>
		/// On Linux, the distribution's name and version (PRETTY_NAME of /etc/os-release); empty
		/// elsewhere or when it can't be read.
		/// </summary>
		public static string LongLinuxVersionString
		{
			get
			{
				if (!IsLinux)
					return string.Empty;
				try
				{
					foreach (string line in File.ReadLines("/etc/os-release"))
					{
						if (line.StartsWith("PRETTY_NAME=", StringComparison.Ordinal))
							return line.Substring("PRETTY_NAME=".Length).Trim('"');
					}
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// Version of FieldWorks installed beside this program. FieldWorks is not looked for
		/// here, so this is empty.
		/// </summary>
		public static string FieldWorksVersionString => string.Empty;
	}
}
