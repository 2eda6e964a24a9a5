using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace PtxUtils
{
	/// <summary>
	/// Tests whether texts contain a search text.
	/// </summary>
	public sealed class TextSearcher
	{
		private readonly Regex regex;
		private readonly bool ignoreDiacritics;

		/// <summary>
		/// Creates a searcher.
		/// </summary>
		/// <param name="searchText">The text looked for.</param>
		/// <param name="ignoreCase">Compare without regard to case.</param>
		/// <param name="ignoreDiacritics">Compare without regard to combining marks (accents).</param>
		/// <param name="allowWildcards">A '*' in the search text stands for any chars, a '?' for
		/// one char.</param>
		public TextSearcher(string searchText, bool ignoreCase, bool ignoreDiacritics, bool allowWildcards)
		{
			this.ignoreDiacritics = ignoreDiacritics;
			string text = Prepare(searchText ?? "");
			string pattern = Regex.Escape(text);
			if (allowWildcards)
				pattern = pattern.Replace(@"\*", ".*").Replace(@"\?", ".");
			var options = RegexOptions.CultureInvariant | RegexOptions.Singleline;
			if (ignoreCase)
				options |= RegexOptions.IgnoreCase;
			regex = new Regex(pattern, options);
		}

		/// <summary>
		/// True when the text contains the search text; null never does.
		/// </summary>
		public bool IsMatch(string text)
		{
			return text != null && regex.IsMatch(Prepare(text));
		}

		private string Prepare(string text)
		{
			if (!ignoreDiacritics)
				return text.Normalize(NormalizationForm.FormC);
			var sb = new StringBuilder(text.Length);
			foreach (char c in text.Normalize(NormalizationForm.FormD))
			{
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					sb.Append(c);
			}
			return sb.ToString().Normalize(NormalizationForm.FormC);
		}
	}
}
