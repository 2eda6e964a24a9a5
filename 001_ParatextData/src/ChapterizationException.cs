using System;

namespace Paratext.Data
{
	/// <summary>
	/// A book's text cannot be split into chapters (its chapters are out of order).
	/// </summary>
	public class ChapterizationException : Exception
	{
		/// <summary>
		/// Creates the exception with its message.
		/// </summary>
		public ChapterizationException(string message)
			: base(message)
		{
		}
	}
}
