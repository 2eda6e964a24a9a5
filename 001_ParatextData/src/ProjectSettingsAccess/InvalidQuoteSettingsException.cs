using System;

namespace Paratext.Data.ProjectSettingsAccess
{
	/// <summary>
	/// An exception to indicate that Paratext detected improper quote settings.
	/// </summary>
	[Serializable]
	public class InvalidQuoteSettingsException : Exception
	{
		/// <summary> Indicates whether or not the project assigns special meaning to quotes either
		/// for typesetting purposes or in interpretting relationships between verses </summary>
		public bool QuotesNotInUse { get; private set; }

		/// <summary> Constructor </summary>
		public InvalidQuoteSettingsException(string message, bool quotesNotInUse = false) : base(message)
		{
			// Defaults to false, so callers that only pass a message report quote settings that
			// are in use but invalid.
			QuotesNotInUse = quotesNotInUse;
		}
	}
}
