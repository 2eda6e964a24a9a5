using ICSharpCode.SharpZipLib.Zip;

namespace Paratext.Data.Archiving
{
	/// <summary>
	/// Verifies a resource zip file: each entry must read back whole (decrypted with the
	/// zip file's password, if it is encrypted) and match its checksum.
	/// </summary>
	public sealed class ZipResourceVerifier
	{
		private readonly ZipFile zipFile;

		/// <summary>
		/// Verifies <paramref name="zipFile"/> (with its password set when it is encrypted).
		/// </summary>
		public ZipResourceVerifier(ZipFile zipFile)
		{
			this.zipFile = zipFile;
		}

		/// <summary>
		/// True when every entry reads back correctly.
		/// </summary>
		public bool Verify()
		{
			return zipFile.TestArchive(true);
		}
	}
}
