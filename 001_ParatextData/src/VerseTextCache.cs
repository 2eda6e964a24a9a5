using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// This class obtains the text of a verse or a verse reference on demand but keeps it in an
	/// in-memory cache so that subsequent lookups are much quicker. Each book is cached separately
	/// (so you can GetVerseText on any arbitrary ordering of cached and non-cached references).
	/// </summary>
	public class VerseTextCache
	{
		private readonly ScrText scrText;
		private readonly Dictionary<int, Dictionary<string, string>> bookCache = new Dictionary<int, Dictionary<string, string>>();
		private readonly Dictionary<int, Dictionary<string, string>> verseRangeCache = new Dictionary<int, Dictionary<string, string>>();
		private readonly Func<UsfmToken, bool> tokenFilter;
		private readonly object syncHandle = new object();

		/// <summary>
		/// Initializes a new instance of the VerseTextCache class.
		/// </summary>
		public VerseTextCache(ScrText scrText)
		{
			this.scrText = scrText;
			tokenFilter = token => (token.Type == UsfmTokenType.Text);
			// Every canon book gets a dictionary up front, so the per-book dictionary can serve as
			// its own lock and is never replaced.
			foreach (int bookNum in Canon.AllBookNumbers)
				bookCache.Add(bookNum, new Dictionary<string, string>());
		}

		/// <summary>
		/// Clears all cached verse text
		/// </summary>
		public void Clear()
		{
			foreach (Dictionary<string, string> book in bookCache.Values)
			{
				// Each book is locked on its own so clearing does not race with a load of that
				// book.
				lock (book)
					book.Clear();
			}

			lock (syncHandle)
				verseRangeCache.Clear();
		}

		/// <summary>
		/// Gets the verse text for a given verse ref.  If the verse text for this ref is cached
		/// already, it is returned right away.  Otherwise the entire book containing the given
		/// ref is fetched and all verses in it are cached before returning this particular one.
		/// </summary>
		/// <param name="verseRef">The verse reference</param>
		/// <returns>The verse text for the given verse reference</returns>
		/// <exception cref="Exception">Thrown if there is a problem reading the text of the book
		/// or locating the desired verse</exception>
		public string GetVerseText(VerseRef verseRef)
		{
			int bookNum = verseRef.BookNum;
			Dictionary<string, string> cachedBook = GetCachedBookText(bookNum);
			string key = GetVerseTextCacheKey(verseRef);
			// A missing key comes back as the empty string, not null.
			string verseText = "";
			if (cachedBook != null)
				lock (cachedBook)
					verseText = cachedBook.TryGetValue(key, out var foundText) ? foundText : "";

			// A bridge with no text of its own is pieced together from the text of each verse it
			// covers.
			if (cachedBook != null && string.IsNullOrEmpty(verseText) && verseRef.HasMultiple)
			{
				Dictionary<string, string> verseRangeLookup;
				lock (syncHandle)
				{
					// A book with no range entries gets a local empty map that is never stored in
					// verseRangeCache.
					if (!verseRangeCache.TryGetValue(bookNum, out verseRangeLookup))
						verseRangeLookup = new Dictionary<string, string>();
				}

				StringBuilder sb = new StringBuilder();
				// startVerse skips verses already covered by an appended bridge, so bridge text is
				// not added twice.
				var startVerse = new VerseRef(verseRef.BBBCCCVVV, verseRef.Versification);
				lock (cachedBook)
				foreach (VerseRef vref in verseRef.AllVerses())
				{
					if (vref >= startVerse)
					{
						key = GetVerseTextCacheKey(vref);
						if (cachedBook.TryGetValue(key, out verseText))
						{
							sb.Append(verseText);
							if (verseRangeLookup.TryGetValue(vref.ToString(), out var rangeString))
							{
								var range = new VerseRef(rangeString, verseRef.Versification);
								// When vref belongs to a cached bridge, the next verse taken is
								// the one after that bridge's last verse.
								startVerse = range.AllVerses().Last();
							}
							else
								startVerse = vref.Clone();

							startVerse.NextVerse();
						}
					}
				}

				verseText = sb.ToString();
			}

			return verseText;
		}

		/// <summary>
		/// Gets the verse text for a given verse ref that includes all segments.  If the verse
		/// text for this ref is cached already, it is returned right away.  Otherwise the entire
		/// book containing the given ref is fetched and all verses in it are cached before
		/// returning this particular one.
		/// </summary>
		/// <param name="verseRef">The verse reference (must not be a verse bridge)</param>
		/// <returns>The verse text for the given verse reference, including all segments</returns>
		/// <exception cref="Exception">Thrown if there is a problem reading the text of the book
		/// or locating the desired verse</exception>
		public string GetVerseTextAllSegments(VerseRef verseRef)
		{
			if (verseRef.HasMultiple)
				return GetVerseTextSafe(verseRef);

			try
			{
				Dictionary<string, string> cachedBook = GetCachedBookText(verseRef.BookNum);
				if (cachedBook == null)
					return "";
				// The key leaves out the segment letter, so text from every segment of the verse
				// is found under one entry.
				string key = GetVerseTextCacheKey(verseRef, true);
				lock (cachedBook)
					if (cachedBook.TryGetValue(key, out var verseText))
						return verseText;

				return "";
			}
			catch (Exception ex)
			{
				// Errors come back as text in the result, not as an exception.
				return "*** " + verseRef + ": " + ex.Message + " ***";
			}
		}

		/// <summary>
		/// Indicates whether or not the specified verse exists in the scripture text or not.
		/// </summary>
		/// <param name="verseRef">The verse reference</param>
		/// <returns>
		/// <c>true</c> if the specified verse exists; <c>false</c> otherwise.
		/// </returns>
		public bool VerseExists(VerseRef verseRef)
		{
			int bookNum = verseRef.BookNum;
			string key = GetVerseTextCacheKey(verseRef);

			Dictionary<string, string> cachedBook = GetCachedBookText(bookNum);
			if (cachedBook == null)
				return false;
			lock (cachedBook)
				return cachedBook.ContainsKey(key);
		}

		/// <summary>
		/// Gets the verse text for a given verse ref and catches the exception that could be
		/// thrown if the key is not valid for the scripture text.
		/// </summary>
		/// <param name="verseRef">The verse reference</param>
		/// <returns>If verse text is found, the verse text for the given verse reference. Otherwise is an error message.</returns>
		public string GetVerseTextSafe(VerseRef verseRef)
		{
			try
			{
				return GetVerseText(verseRef);
			}
			catch (Exception ex)
			{
				return "*** " + verseRef + ": " + ex.Message + " ***";
			}
		}

		/// <summary>
		/// Clear the cache for the book specified.
		/// </summary>
		/// <param name="bookNum">The book number whose cache should be cleared.</param>
		public void ClearCacheForBook(int bookNum)
		{
			Dictionary<string, string> cachedBook = bookCache[bookNum];
			lock (cachedBook)
				cachedBook.Clear();
			lock (syncHandle)
				verseRangeCache.Remove(bookNum);
		}

		/// <summary>
		/// Generates a key to be used with the _verseText dictionary.
		/// </summary>
		private static string GetVerseTextCacheKey(VerseRef verseRef, bool useVerseNumOnly = false)
		{
			return verseRef.BookNum + "/" + verseRef.ChapterNum + "/" + verseRef.VerseNum + "/" +
				   (useVerseNumOnly ? "" : verseRef.Verse);
		}

		/// <summary>
		/// Gets the cached text of a book.  If the cache for this book is already loaded, it is
		/// returned directly; otherwise it is loaded before being returned.
		/// </summary>
		private Dictionary<string, string> GetCachedBookText(int bookNum)
		{
			// Books not listed as present return null; callers treat that as no text.
			if (!scrText.Settings.BooksPresentSet.IsSelected(bookNum))
				return null;

			var bookText = bookCache[bookNum];
			lock (bookText)
			{
				// A non-empty dictionary means the book is loaded. A book that yields no entries
				// is loaded again on every call.
				if (bookText.Count > 0)
					return bookText;

				List<UsfmToken> tokens = scrText.Parser.GetUsfmTokens(bookNum);
				VerseRef verseRef = new VerseRef(bookNum, 1, 0, scrText.Settings.Versification);
				ScrParserState state = new ScrParserState(scrText, verseRef);
				VerseRef cachedVerseRef = verseRef.Clone();
				StringBuilder bldrVerseText = new StringBuilder();

				for (int i = 0; i < tokens.Count; i++)
				{
					state.UpdateState(tokens, i, false);
					// Text is gathered until the reference changes, then stored under both the
					// segmented key and the verse-only key.
					if (!state.VerseRef.Equals(cachedVerseRef))
					{
						string text = bldrVerseText.ToString();
						CacheVerseText(bookText, cachedVerseRef, text, true);
						CacheVerseText(bookText, cachedVerseRef, text, false);
						bldrVerseText.Length = 0;
						cachedVerseRef = state.VerseRef.Clone();
					}

					// Only plain text tokens in verse text are kept; figure text is left out.
					if (tokenFilter(tokens[i]) && state.IsVerseText && !state.IsFigure)
						bldrVerseText.Append(tokens[i].ToUsfm());
				}
				// The last verse has no reference change after it, so it is flushed once the loop
				// ends.
				CacheVerseText(bookText, cachedVerseRef, bldrVerseText.ToString(), true);
				CacheVerseText(bookText, cachedVerseRef, bldrVerseText.ToString(), false);

				return bookText;
			}
		}

		/// <summary>
		/// Cache the verse text for the given VerseRef.  If this is a verse bridge, it also
		/// caches the combined text for the bridge.
		/// </summary>
		private void CacheVerseText(Dictionary<string, string> bookText, VerseRef verseRef,
			string verseText, bool useVerseNumOnly)
		{
			// Spaces are regularized and non-text marks removed before storing, so every key holds
			// cleaned text.
			var usableText = ScrParser.StripNonTextMarks(UsfmToken.RegularizeSpaces(verseText));

			Dictionary<string, string> verseRangeDict = null;

			if (verseRef.HasMultiple)
			{
				if (!useVerseNumOnly)
				{
					string key = GetVerseTextCacheKey(verseRef);
					bookText.TryGetValue(key, out var existingTextInBridge);
					// Bridge text is appended, not overwritten, so repeated occurrences of one
					// reference build up in order.
					bookText[key] = (existingTextInBridge != null) ? existingTextInBridge + usableText : usableText;
				}

				lock (syncHandle)
				{
					if (!verseRangeCache.TryGetValue(verseRef.BookNum, out verseRangeDict))
						verseRangeCache[verseRef.BookNum] = verseRangeDict = new Dictionary<string, string>();
				}
			}

			foreach (VerseRef vref in verseRef.AllVerses())
			{
				string key = GetVerseTextCacheKey(vref, useVerseNumOnly);
				bookText.TryGetValue(key, out var existingTextInVerse);
				bookText[key] = (existingTextInVerse != null) ? existingTextInVerse + usableText : usableText;

				if (verseRangeDict != null)
					verseRangeDict[vref.ToString()] = verseRef.ToString();
			}
		}
	}
}
