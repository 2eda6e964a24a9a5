using Icu;
using System;
using System.Diagnostics;
using System.IO;
using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// Provides ICU dll location services
	/// </summary>
	public static class ICUDllLocator
	{
		static bool initialized = false;

		/// <summary>
		/// Initializes this class. Must be called at startup before any other method in this class.
		/// </summary>
		/// <param name="allowLoadingFieldWorksICU">
		/// Whether to allow using ICU library from a FieldWorks installation or development environment,
		/// in preference to the standard Paratext installation.</param>
		/// <param name="confineICUVersion">
		/// Whether to restrict the ICU version to 59; otherwise ICU 44-90 may be used.</param>
		public static void Initialize(bool allowLoadingFieldWorksICU = false, bool confineICUVersion = true)
		{
			// Only the first call has any effect. Arguments passed on later calls are ignored.
			if (initialized)
				return;
			initialized = true;
			string installPath = ParatextInfo.BaseFolder;
			string fwBaseFolder = FieldWorks.CodePath;

			// The FieldWorks copy is used only when allowed and its path is non-empty.
			bool allowFW = allowLoadingFieldWorksICU && !string.IsNullOrEmpty(fwBaseFolder) ;
			string pathsForICU;

			if (allowFW)
			{
				// FieldWorks ICU is found in $BaseFolder/lib/$Architecture.
				string icu4cPath = Path.Combine(fwBaseFolder, "lib", Environment.Is64BitProcess ? "x64" : "x86");
				// Tell the module that wraps the ICU libraries where to find them. Required
				// in case of using FLEx libraries.
				Icu.Wrapper.SetPreferredIcu4cDirectory(icu4cPath);
				// Both the FieldWorks base folder and its architecture folder are added.
				pathsForICU = fwBaseFolder + Path.PathSeparator + icu4cPath;
			}
			else
			{
				pathsForICU = Path.Combine(installPath, Environment.Is64BitProcess ? "icu64" : "icu32");
			}

			// PATH is extended only on Windows.
			if (Platform.IsWindows)
			{
				// Add ICU dlls to path for ICU.Net
				Environment.SetEnvironmentVariable("PATH", Environment.GetEnvironmentVariable("PATH") + Path.PathSeparator + pathsForICU);
			}

			// Set which icu versions to use.
			if (!allowFW && confineICUVersion)
				Icu.Wrapper.ConfineIcuVersions(59, -1);
			else
				Icu.Wrapper.ConfineIcuVersions(44, 90);

			Trace.TraceInformation($"*** {nameof(ICUDllLocator)}.{nameof(Initialize)}: PATH is:");
			Trace.TraceInformation(Environment.GetEnvironmentVariable("PATH"));
			Trace.TraceInformation("***");
		}
	}
}
