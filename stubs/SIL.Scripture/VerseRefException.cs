// Stand-in for the SIL.Scripture library (VerseRefException), written from what the callers in 001/002 use.
using System;

namespace SIL.Scripture
{
	/// <summary>
	/// Thrown when a verse reference can't be parsed or is built from numbers out of range.
	/// </summary>
	public class VerseRefException : Exception
	{
		/// <summary>
		/// Creates the exception with a message.
		/// </summary>
		public VerseRefException(string message) : base(message)
		{
		}
	}
}
