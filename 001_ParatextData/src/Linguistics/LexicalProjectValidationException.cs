using System;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Carries a LexicalProjectValidationResult so callers can branch on the code instead of
	/// parsing the message.
	/// </summary>
	[Serializable]
	public class LexicalProjectValidationException : Exception
	{
		/// <summary>
		/// Gets the exception's validation result code.
		/// </summary>
		public LexicalProjectValidationResult Result { get; }

		/// <summary>
		/// Creates a new exception instance.
		/// </summary>
		/// <param name="result">The validation result code.</param>
		public LexicalProjectValidationException(LexicalProjectValidationResult result) : base(
			$"The associated lexical project is invalid, code: {result}.")
		{
			// The message already includes the code; it is kept here for programmatic checks.
			Result = result;
		}
	}
}
