using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using SIL.Scripture;

namespace Paratext.Data.ProjectComments
{
	public static class ScriptureLinksHelper
	{
		/// <summary>
		/// Standard book IDs joined as alternatives, for example "GEN|EXO|…", and used in the book
		/// group of the pattern.
		/// </summary>
		private static readonly string bookIds;
		private const string verseRegEx = @"(?<verse>\d{1,3}(PRJ_SEGMENTS)?((-|PRJ_RANGE)\d{1,3}(PRJ_SEGMENTS)?)?)";
		/// <summary>
		/// The lookahead ends a match at a non-digit or the end of the text, so "3:16" does not
		/// match only part of "3:167".
		/// </summary>
		private const string refEndRegEx = @"(?=(\D|$))";
		private static readonly string refRegex;
		private static readonly Regex linkFinder = new Regex(@"<a[^>]*?>.*?<\/a>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Dictionary<HexId, Regex> scrTextRefRegEx = new Dictionary<HexId, Regex>();

		static ScriptureLinksHelper()
		{
			IEnumerable<string> bookIdsList = Canon.AllBookIds;
			bookIds = string.Join("|", bookIdsList.ToArray<string>());
			// Placeholders are in all caps so Initialize can swap in separators, segments and book
			// names for each project.
			refRegex = @"(((?<book>(" + bookIds + @"PRJ_BOOKNAMES))\s?)?" + // The optional book for the reference (only 3-character abbreviations) (PRJ_BOOKNAMES placeholder for adding related book names)
				@"(?<chapter>\d{1,3})(\:|PRJ_CHAP_VERSE_SEP)" + verseRegEx + refEndRegEx + // Matches a standard chap:verse reference
				@")|" +
				@"((?<chapter>\d{1,3})(\:|PRJ_CHAP_VERSE_SEP)" + verseRegEx + refEndRegEx + // Matches just a chap:verse
				@")|" +
				@"([vV]" + verseRegEx + refEndRegEx + @")"; // Matches a v#
		}

		/// <summary>
		/// Initialize the RegEx for finding scripture references when TCM handlers are registered for matching comments.
		/// </summary>
		public static void Initialize(IEnumerable<ScrText> scrTexts)
		{
			// The shared regex map is read under the same lock in CreateScriptureLinks.
			lock (scrTextRefRegEx) 
			{
				foreach (ScrText scrText in scrTexts.Where(s => s.Guid != null))
				{
					var refPattern = refRegex
						.Replace("PRJ_RANGE", string.Join("|", scrText.Settings.VerseRangeSeparatorList
							.Select(Regex.Escape)))
						.Replace("PRJ_CHAP_VERSE_SEP", Regex.Escape(scrText.Settings.ChapterVerseSeparator));
					var bookNames = scrText.BookNames.GetBookNames(ProjectSettingsAccess.BookNameSource.Abbreviation)
						.Where(bk => bk.Length > 0)
						.Select(Regex.Escape)
						.ToList();
					var bookShortNames = scrText.BookNames.GetBookNames(ProjectSettingsAccess.BookNameSource.ShortName)
						.Where(bk => bk.Length > 0)
						.Select(Regex.Escape)
						.ToList();
					// Longer names are tried first, so a short abbreviation does not match only
					// the front of a longer name.
					List<string> allBookNames = bookNames
						.Concat(bookShortNames)
						.OrderByDescending(bk => bk.Length)
						.ToList();
					refPattern = allBookNames.Any()
						? refPattern.Replace("PRJ_BOOKNAMES", "|" + string.Join("|", allBookNames))
						: refPattern.Replace("PRJ_BOOKNAMES", "");
						// While this is provided by the scrText, it's most often ":".
					string[] segments = scrText.Language.VerseSegmentList.Select(Regex.Escape).ToArray();
					refPattern = segments.Length > 0
						? refPattern.Replace("PRJ_SEGMENTS", string.Join("|", segments))
						: refPattern.Replace("(PRJ_SEGMENTS)?", "");
					// Create the instance RegEx for the given ScrText
					scrTextRefRegEx[scrText.Guid] = new Regex(refPattern);
				}
			}
		}

		/// <summary>
		/// Look for the the regular expressions indicating a scripture reference and
		/// replace with markup for hyper-linking to that position.
		/// </summary>
		/// <param name="scrText">ScrText of the project</param>
		/// <param name="noteRefStr">Reference of the thread</param>
		/// <param name="threadId">ID of the thead; used to link to the thead</param>
		/// <param name="commentText">Text to be modified</param>
		/// <returns>A string containing markup for the text with appropriate hyper-links</returns>
		public static string CreateScriptureLinks(ScrText scrText, string noteRefStr, string threadId, string commentText)
		{
			// Preconditions: commentText must not be null, since Trim is called on it. Projects
			// that were never initialized are returned unchanged.
			if (scrText?.Guid == null || string.IsNullOrEmpty(commentText.Trim()))
				return commentText;
			// Any reference that lies completely inside an existing <a> element is left alone.
			MatchCollection exclude = linkFinder.Matches(commentText);
			var newContentsBldr = new StringBuilder(commentText);

			VerseRef currRef = new VerseRef();
			BookNames bookNames = null;
			MatchCollection refMatches;
			lock (scrTextRefRegEx)
			{
				if (!scrTextRefRegEx.TryGetValue(scrText.Guid, out Regex refRegEx))
					return commentText;
				refMatches = refRegEx.Matches(commentText);
			}

			// Find the references of the form 'book <chapter>:<verse>' or '<chapter>:<verse>' throughout the text
			for (int i = refMatches.Count - 1; i >= 0; i--)
			{
				if (!matchesConflict(refMatches[i], exclude))
				{
					// The note reference and book names are looked up only once, when the first
					// usable match is found.
					if (bookNames == null)
					{
						currRef = new VerseRef(noteRefStr, scrText.Settings.Versification);
						bookNames = scrText.BookNames;
					}
					Match match = refMatches[i];
					string book = match.Groups["book"].ToString();
					string chap = match.Groups["chapter"].ToString();
					string verse = match.Groups["verse"].ToString();

					if (string.IsNullOrEmpty(book))
					{
						book = currRef.Book;
					}
					else if (Canon.BookIdToNumber(book, false) == 0)
					{
						int bookNum = bookNames.GetBookNumFromName(book, false, ProjectSettingsAccess.BookNameSource.Abbreviation);
						if (bookNum == 0)
							bookNum = bookNames.GetBookNumFromName(book, false, ProjectSettingsAccess.BookNameSource.ShortName);
						if (bookNum == 0)
							continue;
						book = Canon.BookNumberToId(bookNum);
					}

					if (string.IsNullOrEmpty(chap))
						chap = currRef.Chapter;
					if (new VerseRef(book, chap, verse, scrText.Settings.Versification).Valid)
					{
						string link = match.Value.Trim();
						// Example: "3:16" in a note on JHN gives href "goto:JHN 3:16|threadId".
						string linkMarkup = $"<a href=\"goto:{book.ToUpperInvariant()} {chap}:{verse}|{threadId}\">{link}</a>";
						newContentsBldr.Remove(match.Index, match.Length);
						newContentsBldr.Insert(match.Index, linkMarkup);
					}
				}
			}

			return newContentsBldr.ToString();
		}
   
		/// <summary>
		/// Look for the the regular expressions indicating a scripture reference and 
		/// replace for markup for hyper-linking to that position.
		/// </summary>
		/// <param name="scrtext">ScrText of the project</param>
		/// <param name="currRef">current reference</param>
		/// <param name="articleText">text to be modified</param>
		/// <returns>A string containing markup for the text with appropriate hyper-links</returns>
		public static string CreateScriptureLinks(ScrText scrtext, VerseRef currRef,string articleText)
		{
			if (scrtext?.Guid == null || string.IsNullOrEmpty(articleText.Trim()))
				return articleText;
			var newContentsBldr = new StringBuilder(articleText);

			BookNames bookNames = null;
			MatchCollection refMatches;
			lock (scrTextRefRegEx)
			{
				if (!scrTextRefRegEx.TryGetValue(scrtext.Guid, out Regex refRegEx))
					return articleText;
				refMatches = refRegEx.Matches(articleText);
			}

			for (int i = refMatches.Count - 1; i >= 0; i--)
			{
				bookNames = scrtext.BookNames;
				Match match = refMatches[i];
				string book = match.Groups["book"].ToString();
				string chap = match.Groups["chapter"].ToString();
				string verse = match.Groups["verse"].ToString();

				if (string.IsNullOrEmpty(book))
				{
					book = currRef.Book;
				}
				else if (Canon.BookIdToNumber(book, false) == 0)
				{
					int bookNum = bookNames.GetBookNumFromName(book, false, ProjectSettingsAccess.BookNameSource.Abbreviation);
					if (bookNum == 0)
						bookNum = bookNames.GetBookNumFromName(book, false, ProjectSettingsAccess.BookNameSource.ShortName);
					if (bookNum == 0)
						continue;
					book = Canon.BookNumberToId(bookNum);
				}

				// continue if the book is present in project.
				if (scrtext.BooksPresentSet.IsSelected(Canon.BookIdToNumber(book, true)))
				{
					if (string.IsNullOrEmpty(chap))
						chap = currRef.Chapter;
					if (new VerseRef(book, chap, verse, scrtext.Settings.Versification).Valid)
					{
						string link = match.Value.Trim();
						string linkMarkup = $"<a href=\"goto:{book.ToUpperInvariant()} {chap}:{verse}\">{link}</a>";
						newContentsBldr.Remove(match.Index, match.Length);
						newContentsBldr.Insert(match.Index, linkMarkup);
					}
				}
			}
			return newContentsBldr.ToString();
		}	

		/// <summary>
		/// Determine if the match conflicts with any currently matching anchor tags
		/// </summary>
		/// <param name="match">the regex match</param>
		/// <param name="matches">all matches</param>
		/// <returns></returns>
		private static bool matchesConflict(Match match, MatchCollection matches)
		{
			var start = match.Index;
			var end = start + match.Length;
			for (int i = 0; i < matches.Count; i++)
			{
				var keepStart = matches[i].Index;
				var keepEnd = keepStart + matches[i].Length;
				// A match conflicts only when it lies fully inside an anchor; a partial overlap
				// does not count.
				if (start >= keepStart && end <= keepEnd)
					return true;
			}
			return false;
		}
	}
}
