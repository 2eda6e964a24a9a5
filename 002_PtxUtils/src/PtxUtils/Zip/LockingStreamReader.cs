using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace PtxUtils.Zip
{
	/// <summary>
	/// Reads the text of a zip entry. The entry is read while the zip file is locked (a ZipFile
	/// can't serve two readers at once), so readers on several threads can share one zip file.
	/// </summary>
	public sealed class LockingStreamReader : StreamReader
	{
		/// <summary>
		/// Reads the entry in the given encoding (null: UTF-8, or as its byte order mark says).
		/// </summary>
		public LockingStreamReader(ZipFile zipFile, ZipEntry entry, Encoding encoding)
			: base(ReadEntry(zipFile, entry), encoding ?? Encoding.UTF8, true)
		{
		}

		internal static MemoryStream ReadEntry(ZipFile zipFile, ZipEntry entry)
		{
			var data = new MemoryStream();
			lock (zipFile)
			{
				using (Stream stream = zipFile.GetInputStream(entry))
					stream.CopyTo(data);
			}
			data.Position = 0;
			return data;
		}
	}
}
