using System;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// A Mercurial operation failed.
	/// </summary>
	public class HgException : Exception
	{
		/// <summary>
		/// Creates the exception with its message.
		/// </summary>
		public HgException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Creates the exception with its message and the exception that caused it.
		/// </summary>
		public HgException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
