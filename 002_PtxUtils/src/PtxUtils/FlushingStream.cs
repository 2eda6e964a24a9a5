using System.IO;

namespace PtxUtils
{
	/// <summary>
	/// A stream that writes a new file (replacing any old one) and, when closed, flushes the
	/// data through to the disk before closing it.
	/// </summary>
	public sealed class FlushingStream : FileStream
	{
		/// <summary>
		/// Creates the file at path for writing.
		/// </summary>
		public FlushingStream(string path) : base(path, FileMode.Create, FileAccess.Write, FileShare.None)
		{
		}

		/// <summary>
		/// Flushes to the disk, then closes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && CanWrite)
				Flush(true);
			base.Dispose(disposing);
		}
	}
}
