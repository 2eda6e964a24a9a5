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
	}
}
