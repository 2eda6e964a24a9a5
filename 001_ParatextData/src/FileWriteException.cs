using System;

namespace Paratext.Data
{
	/// <summary>
	/// A project file could not be written.
	/// </summary>
	[Serializable]
	public class FileWriteException : Exception
	{
		/// <summary>
		/// Wraps <paramref name="innerException"/>, naming the file.
		/// </summary>
		public FileWriteException(string fileName, Exception innerException)
			: base("Cannot write " + fileName + ": " + innerException.Message, innerException)
		{
			FileName = fileName;
		}

		/// <summary>The file that could not be written.</summary>
		public string FileName { get; }
	}
}
