using System.IO;

namespace Paratext.Data.Encodings
{
	/// <summary>
	/// Reads files through a <see cref="StringEncoder"/>.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>When the file was last written (UTC).</summary>
		public static System.DateTime GetModificationDate(string path) => PtxUtils.FileUtils.GetModificationDate(path);

		/// <summary>Reads the text of a file through the encoder; null when the file is missing.</summary>
		public static void ReadFile(string path, out string text, StringEncoder encoder) =>
			text = File.Exists(path) ? encoder.Convert(File.ReadAllBytes(path)) : null;

		/// <summary>Whether the file may be written.</summary>
		public static bool IsFileWritable(string path) => PtxUtils.FileUtils.IsFileWritable(path);

		/// <summary>Makes a read-only file writable.</summary>
		public static void MakeFileWritable(string path) => PtxUtils.FileUtils.MakeFileWritable(path);

		/// <summary>Writes the text to the file through the encoder, replacing the file.</summary>
		public static void WriteTextToFile(string text, string path, StringEncoder encoder) =>
			File.WriteAllBytes(path, encoder.Convert(text));
	}
}
