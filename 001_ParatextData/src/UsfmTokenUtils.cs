using System.Collections.Generic;
using JetBrains.Annotations;

namespace Paratext.Data
{
	/// <summary>
	/// Utility functions for UsfmTokens
	/// </summary>
	public class UsfmTokenUtils
	{
		/// <summary>
		/// Loops over tokens and drops all tokens where excludeToken returns true along with all
		/// tokens up to and including the end token of the dropped element. For example, if
		/// excludeToken indicates the token is the start of a footnote, text within the footnote
		/// would be dropped.
		/// </summary>
		[NotNull]
		public static IEnumerable<UsfmToken> ExcludeTokens([NotNull] IEnumerable<UsfmToken> tokens,
			[NotNull] System.Func<UsfmToken, bool> excludeToken)
		{
			// Only one exclusion is tracked at a time: a second excluded token before the first
			// closes replaces the awaited end marker.
			bool keep = true;
			string closingToken = null;
			foreach (UsfmToken t in tokens)
			{
				// The excluded token itself is never yielded, even when it starts a new exclusion
				// inside an old one.
				if (excludeToken(t))
				{
					keep = false;
					closingToken = GetEndMarker(t);
				}
				else if (closingToken != null && t.Marker == closingToken)
				{
					// The closing token is dropped too; keeping resumes with the token after it.
					keep = true;
					closingToken = null;
				}
				else if (keep)
				{
					yield return t;
				}
			}
		}

		internal static string GetEndMarker(UsfmToken token)
		{
			// The study-bible sidebar closes with esbe rather than the usual esb* form, so
			// matching on EndMarker alone would never end the exclusion.
			string endMarker = token.EndMarker;
			if (endMarker == "esb*")
				endMarker = "esbe";
			return endMarker;
		}
	}
}
