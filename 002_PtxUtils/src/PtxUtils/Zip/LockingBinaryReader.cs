using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace PtxUtils.Zip
{
	/// <summary>
	/// Reads the bytes of a zip entry, read while the zip file is locked (see
	/// <see cref="LockingStreamReader"/>).
	/// </summary>
	public sealed class LockingBinaryReader : BinaryReader
	{
		/// <summary>
		/// Reads the entry.
		/// </summary>
		public LockingBinaryReader(ZipFile zipFile, ZipEntry entry)
			: base(LockingStreamReader.ReadEntry(zipFile, entry))
		{
		}
	}
}
