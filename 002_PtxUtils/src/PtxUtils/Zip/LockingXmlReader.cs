using System.Xml;
using ICSharpCode.SharpZipLib.Zip;

namespace PtxUtils.Zip
{
	/// <summary>
	/// Reads the XML of a zip entry, read while the zip file is locked (see
	/// <see cref="LockingStreamReader"/>).
	/// </summary>
	public sealed class LockingXmlReader : XmlTextReader
	{
		/// <summary>
		/// Reads the entry.
		/// </summary>
		public LockingXmlReader(ZipFile zipFile, ZipEntry entry)
			: base(LockingStreamReader.ReadEntry(zipFile, entry))
		{
		}
	}
}
