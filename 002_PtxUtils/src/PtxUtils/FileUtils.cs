using System;
using System.IO;

namespace PtxUtils
{
	/// <summary>
	/// Helpers for files.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// When the file was last written (UTC).
		/// </summary>
		public static DateTime GetModificationDate(string path)
		{
			return File.GetLastWriteTimeUtc(path);
		}

		/// <summary>
		/// True when the file exists and is not read-only.
		/// </summary>
		public static bool IsFileWritable(string path)
		{
			return File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) == 0;
		}

		/// <summary>
		/// Clears the read-only flag of the file.
		/// </summary>
		public static void MakeFileWritable(string path)
		{
			File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
		}

		/// <summary>
		/// The path of fullPath relative to the folder basePath (fullPath itself when it is not
		/// inside that folder).
		/// </summary>
		public static string RelativeFileName(string basePath, string fullPath)
		{
			string folder = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
				Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(fullPath);
			StringComparison comparison = Platform.IsWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return full.StartsWith(folder, comparison) ? full.Substring(folder.Length) : fullPath;
		}

		/// <summary>
		/// Deletes the file (first clearing its read-only flag); a missing file is no error.
		/// </summary>
		public static void SHDeleteFile(string path)
		{
			if (!File.Exists(path))
				return;
			MakeFileWritable(path);
			File.Delete(path);
		}
	}
}
