using System;
using System.Text.RegularExpressions;

namespace Paratext.Data.ProjectComments
{
	/// <summary>
	/// Web addresses in note text.
	/// </summary>
	public static class UrlLinksHelper
	{
		/// <summary>An address starting with http://, https:// or www., up to white space or markup.</summary>
		private static readonly Regex urlRegex = new Regex(@"\b(?:https?://|www\.)[^\s<>""']+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		/// <summary>
		/// Turns the web addresses in HTML-escaped text into links.
		/// </summary>
		public static string CreateScriptureLinks(string text)
		{
			return urlRegex.Replace(text, m =>
			{
				string href = m.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase) ? "http://" + m.Value : m.Value;
				return "<a href=\"" + href + "\">" + m.Value + "</a>";
			});
		}

		/// <summary>
		/// True for a link to a web page (http or https), false for other links such as the
		/// Scripture "goto:" links.
		/// </summary>
		public static bool IsExternalLink(string url)
		{
			return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
				url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
		}
	}
}
