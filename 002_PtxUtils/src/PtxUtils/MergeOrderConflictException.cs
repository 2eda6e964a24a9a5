using System;

namespace PtxUtils
{
	/// <summary>
	/// Thrown by a list merge when both sides changed the order of the items differently.
	/// </summary>
	public class MergeOrderConflictException : Exception
	{
		/// <summary>
		/// Creates the exception.
		/// </summary>
		public MergeOrderConflictException() : base("Both sides changed the order of the list differently.")
		{
		}
	}
}
