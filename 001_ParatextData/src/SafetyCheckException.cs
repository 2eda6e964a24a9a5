using System;

namespace Paratext.Data
{
	/// <summary>
	/// Thrown when an operation would break a safety rule, e.g. making a zipped resource editable.
	/// </summary>
	public sealed class SafetyCheckException : Exception
	{
		/// <summary>
		/// The operation is refused for the reason <paramref name="message"/> gives.
		/// </summary>
		public SafetyCheckException(string message) : base(message)
		{
		}
	}
}
