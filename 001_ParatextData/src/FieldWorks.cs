/*
 * Finds a FieldWorks code directory that has the ICU library it needs. The directory comes from
 * the FIELDWORKSDIR environment variable, or else from a fixed Linux path or a Windows registry
 * value. It is used only if it exists and passes the ICU check; otherwise the result is null.
 * IsInstalled is true only when such a directory is found.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PtxUtils;
using System.Linq;

namespace Paratext.Data
{
  public static class FieldWorks
  {
    private const string requiredIcuFilePattern = "icuuc*.dll";
    private const string minumumIcuVersion = "icuuc54.dll";

    public static bool IsInstalled => !string.IsNullOrEmpty(CodePath);

    public static string CodePath
    {
      get
      {
        var path = Environment.GetEnvironmentVariable("FIELDWORKSDIR");
        if (string.IsNullOrEmpty(path))
        {
          path = Platform.IsLinux
            ? "/usr/lib/fieldworks"
            : (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\SIL\FieldWorks\8", "RootCodeDir", null);
        }
        // When the directory is missing or fails the ICU check, the result is null.
        return !string.IsNullOrEmpty(path) && Directory.Exists(path) && IsIcuAvailable(path)
          ? path
          : null;
      }
    }

    private static bool IsIcuAvailable(string fwCodePath)
    {
      // On Linux a fixed library path is checked, whatever directory was passed in.
      if (Platform.IsLinux)
      {
        return File.Exists("/usr/lib/fieldworks/lib/libicuuc.so");
      }

      if (Directory.EnumerateFiles(fwCodePath, requiredIcuFilePattern).Any(FileExceedsMinimumVersion))
      {
        return true;
      }

      // For the fallback search, the subfolder follows the process bitness: x64 or x86.
      var libDir = Path.Combine(fwCodePath, "lib", Environment.Is64BitProcess ? "x64" : "x86");
      return Directory.Exists(libDir) && Directory.EnumerateFiles(libDir, requiredIcuFilePattern).Any(FileExceedsMinimumVersion);
    }

    /// <summary>
    /// Names are compared ordinally, character by character. "icuuc60.dll" passes because '6' sorts
    /// after '5', and "icuuc54.dll" itself also passes.
    /// </summary>
    private static bool FileExceedsMinimumVersion(string file)
    {
      return string.CompareOrdinal(Path.GetFileName(file), minumumIcuVersion) >= 0;
    }
  }
}
