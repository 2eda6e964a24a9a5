// Stand-in for the SIL.IO library (not available here): only the members this project calls, written from its callers.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace SIL.IO
{
	/// <summary>
	/// File operations that retry a few times when the file is briefly locked by another process
	/// (a virus scanner, an indexer, a sync client) before giving up with the last exception.
	/// </summary>
	public static class RobustFile
	{
		private const int maxAttempts = 10;
		private const int retryDelayMs = 100;

		/// <summary>
		/// True when the file exists.
		/// </summary>
		public static bool Exists(string path)
		{
			return File.Exists(path);
		}

		/// <summary>
		/// Deletes the file; a missing file is not an error.
		/// </summary>
		public static void Delete(string path)
		{
			Retry(() => File.Delete(path));
		}

		/// <summary>
		/// Moves the file; the destination must not exist.
		/// </summary>
		public static void Move(string sourceFileName, string destFileName)
		{
			// An existing destination or a missing source won't go away by waiting.
			Retry(() => File.Move(sourceFileName, destFileName), () => File.Exists(destFileName) || !File.Exists(sourceFileName));
		}

		/// <summary>
		/// Copies the file, replacing the destination when overwrite is true.
		/// </summary>
		public static void Copy(string sourceFileName, string destFileName, bool overwrite)
		{
			Retry(() => File.Copy(sourceFileName, destFileName, overwrite), () => !overwrite && File.Exists(destFileName));
		}

		/// <summary>
		/// Reads the whole file as text, detecting the encoding from a byte order mark (UTF-8 otherwise).
		/// </summary>
		public static string ReadAllText(string path)
		{
			return Retry(() => File.ReadAllText(path));
		}

		/// <summary>
		/// Reads the whole file as text in the given encoding.
		/// </summary>
		public static string ReadAllText(string path, Encoding encoding)
		{
			return Retry(() => File.ReadAllText(path, encoding));
		}

		/// <summary>
		/// Reads the file's lines in the given encoding.
		/// </summary>
		public static string[] ReadAllLines(string path, Encoding encoding)
		{
			return Retry(() => File.ReadAllLines(path, encoding));
		}

		/// <summary>
		/// Reads the whole file as bytes.
		/// </summary>
		public static byte[] ReadAllBytes(string path)
		{
			return Retry(() => File.ReadAllBytes(path));
		}

		/// <summary>
		/// Writes the bytes to the file, replacing any file already there.
		/// </summary>
		public static void WriteAllBytes(string path, byte[] bytes)
		{
			Retry(() => File.WriteAllBytes(path, bytes));
		}

		private static void Retry(Action action, Func<bool> isPermanentFailure = null)
		{
			Retry(() =>
			{
				action();
				return true;
			}, isPermanentFailure);
		}

		/// <summary>
		/// Runs the operation, retrying on IO and access errors. A missing file or folder, or a
		/// failure the caller knows is permanent, is thrown at once.
		/// </summary>
		private static T Retry<T>(Func<T> operation, Func<bool> isPermanentFailure = null)
		{
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					return operation();
				}
				catch (Exception e) when (attempt < maxAttempts && IsTransient(e) && (isPermanentFailure == null || !isPermanentFailure()))
				{
					Thread.Sleep(retryDelayMs);
				}
			}
		}

		private static bool IsTransient(Exception e)
		{
			if (e is FileNotFoundException || e is DirectoryNotFoundException || e is PathTooLongException)
				return false;
			return e is IOException || e is UnauthorizedAccessException;
		}
	}
}
