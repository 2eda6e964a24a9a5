using System;

namespace Paratext.Data.Languages
{
	/// <summary>
	/// An exception when someone provides us with an invalid regex for searching.  It reports:
	/// 1) The message (in the inner exception) reporting the problem
	/// 2) The regex itself.
	/// We derive from Exception rather than RegexParseException because the latter's constructor
	/// doesn't accept an inner exception.
	/// See http://stackoverflow.com/questions/1159124/why-isnt-regexparseexception-serializable
	/// </summary>
	[Serializable]
	public class SearchRegexInvalidException : Exception
	{
		/// <summary>
		/// The regex that wasn't valid.
		/// </summary>
		public readonly string RegexStr;

		/// <summary>
		/// Initializes a new instance of the 
		/// Paratext.SearchRegexInvalidException class.
		/// </summary>
		/// <param name="regexStr">Regex string.</param>
		/// <param name="innerException">Inner exception.</param>
		public SearchRegexInvalidException(string regexStr, Exception innerException)
			: base(null, innerException)
		{
			// The base message is null, so the text describing the problem is only on
			// InnerException; callers showing an error should read it from there.
			RegexStr = regexStr;
		}
	}
}
