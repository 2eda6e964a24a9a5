using System;
using System.IO;

namespace PtxUtils.Files
{
	/// <summary>
	/// Writing a file so that a failed write never leaves a half-written file in its place.
	/// </summary>
	public static class BackupFileUtils
	{
		/// <summary>
		/// Calls write with a temporary path to write the new file to; then validate (when not
		/// null) with the same path, which may throw to refuse it. Only then does the new file
		/// replace the old one, which is kept as path + ".bak". When anything throws, the
		/// temporary file is deleted and the old file stays as it was.
		/// </summary>
		public static void WriteFileCreatingBackup(string path, Action<string> write, Action<string> validate = null)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			string temp = path + ".new";
			string backup = path + ".bak";
			try
			{
				write(temp);
				validate?.Invoke(temp);
				if (File.Exists(path))
				{
					if (File.Exists(backup))
						FileUtils.SHDeleteFile(backup);
					File.Replace(temp, path, backup, true);
				}
				else
					File.Move(temp, path);
			}
			finally
			{
				if (File.Exists(temp))
					ErrorUtils.IgnoreErrors("Removing a temporary file", () => File.Delete(temp));
			}
		}
	}
}
