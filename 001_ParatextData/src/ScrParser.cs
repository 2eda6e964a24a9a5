using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SIL.Scripture;
using Paratext.Data.StudyBible;

namespace Paratext.Data
{
	/// <summary>
	/// Splits tokenized project text into verses and caches tokens and book text per book; all
	/// cache access is under syncHandle and the caches are cleared by ChangeListener when project
	/// text is written.
	/// </summary>
	public class ScrParser
	{
		public ScrParser(ScrText scrText)
		{
			if (scrText == null)
				throw new ArgumentNullException(nameof(scrText));
			this.scrText = scrText;
			verseTextCache = new VerseTextCache(scrText);

			// Low priority so this listener runs after others that react to the same write; it
			// only clears caches.
			WriteLockManager.Default.AddPriorityChangeListener(ChangeListener, true, WriteScope.AllProjects(),
				WriteLockManager.ListenerScopeTypes.Overlaps, 1000, false);	// Low priority
		}

		public ScrText ScrText => scrText;

		public VerseTokens GetVerseTokens(VerseRef verseRef, bool doMapIn, bool exact)

		{
			var tokens = GetUsfmTokens(verseRef, doMapIn: doMapIn, singleChapter: true);
			return GetVerseTokens(tokens, verseRef, exact);
		}

		public VerseTokens GetVerseTokens(List<UsfmToken> tokens, VerseRef verseRef, bool exact)
		{
			return GetVerseTokensList(tokens, verseRef, verseRef, exact).FirstOrDefault();
		}

		/// <summary>
		/// Given a list of tokens, divides them up into verses and returns an enumeration of VerseTokens objects representing the verses.
		/// </summary>
		/// <param name="tokens">List of tokens, which must come from the start of a chapter</param>
		/// <param name="verseStart">First verse to enumerate</param>
		/// <param name="verseEnd">Last verse to enumerate</param>
		/// <param name="exact">If true, only return VerseTokens for verses between verseStart and verseEnd.  If false, tokens may be returned
		/// for verses before verseStart or after verseEnd; the first and last returned result will always overlap but not be completely
		/// contained within, the verse range specified.  That is, verseRange.Overlaps(<returns>[0]) and 
		/// verseRange.Overlaps(<returns>[Length-1]) are both true but verseRange.Contains(<returns>[0) and
		/// verseRange.Contains(<returns>[Length-1]) are both false.</param>
		public IEnumerable<VerseTokens> GetVerseTokensList(List<UsfmToken> tokens, VerseRef verseStart,
			VerseRef verseEnd, bool exact)
		{
			return GetVerseTokensList(tokens, verseStart, verseEnd, exact, scrText.Settings.Versification);
		}

		/// <summary>
		/// Given a list of tokens, divides them up into verses and returns an enumeration of VerseTokens objects representing the verses.
		/// </summary>
		/// <param name="tokens">List of tokens, which must come from the start of a chapter</param>
		/// <param name="verseStart">First verse to enumerate</param>
		/// <param name="verseEnd">Last verse to enumerate</param>
		/// <param name="exact">If true, only return VerseTokens for verses between verseStart and verseEnd.  If false, tokens may be returned
		/// for verses before verseStart or after verseEnd; the first and last returned result will always overlap but not be completely
		/// contained within, the verse range specified.  That is, verseRange.Overlaps(<returns>[0]) and 
		/// verseRange.Overlaps(<returns>[Length-1]) are both true but verseRange.Contains(<returns>[0) and
		/// verseRange.Contains(<returns>[Length-1]) are both false.</param>
		/// <param name="versification">The versification used in when parsing the tokens and verse references</param>
		public static IEnumerable<VerseTokens> GetVerseTokensList(List<UsfmToken> tokens, VerseRef verseStart,
			VerseRef verseEnd, bool exact, ScrVers versification)
		{
			if (tokens == null)
				throw new ArgumentNullException(nameof(tokens));
			if (verseStart.IsDefault)
				throw new ArgumentNullException(nameof(verseStart));
			if (verseEnd.IsDefault)
				throw new ArgumentNullException(nameof(verseEnd));
			if (verseStart > verseEnd || verseStart.BookNum != verseEnd.BookNum)
				throw new ArgumentException(
					"The start reference must be the same or come before the end reference and be for the same book.");

			// The references are cloned before ChangeVersification so the caller's VerseRef values
			// are not altered.
			verseStart = verseStart.Clone();
			verseStart.ChangeVersification(versification);
			verseEnd = verseEnd.Clone();
			verseEnd.ChangeVersification(versification);

			// Starts at verse 0 of chapter 1 so text before the first verse marker (headings,
			// introduction) is collected as its own VerseTokens.
			var verseRef = new VerseRef(verseStart.BookNum, 1, 0, versification);
			var verse = new VerseTokens(verseRef.Clone());
			// AllVerses(true).Last() takes the final verse of a bridge or segment list, so an end
			// of 5-7 stops only after verse 7.
			int refToBreakBBBCCCVVV = verseEnd.AllVerses(true).Last().BBBCCCVVV;
			bool foundSomething = false;
			foreach (UsfmToken tok in tokens)
			{
				// A chapter marker only starts a new verse when it differs from the current
				// chapter or we are past verse 0; otherwise the tokens before it would be yielded
				// as an empty chapter start.
				if (tok.Type == UsfmTokenType.Verse || tok.Type == UsfmTokenType.Chapter &&
					(verseRef.Chapter != tok.Data || verseRef.VerseNum != 0))
				{
					if (verseRef.InRange(verseStart, verseEnd, exact))
					{
						// foundSomething is set only by a verse inside the exact range, so the
						// early break below cannot trigger before the requested range has been
						// reached.
						foundSomething = verseRef.InRange(verseStart, verseEnd, true);
						yield return verse;
					}

					if (tok.Type == UsfmTokenType.Verse)
						verseRef.Verse = tok.Data;
					else
					{
						verseRef.Chapter = tok.Data;
						verseRef.VerseNum = 0;
					}

					verse = new VerseTokens(verseRef.Clone());
					// Stops once past the range; with exact false the verse just after the range
					// may already have been yielded by the check above.
					if (foundSomething && verseRef.BBBCCCVVV > refToBreakBBBCCCVVV)
						break;
				}

				// The verse or chapter token itself belongs to the verse it starts.
				verse.Tokens.Add(tok);
			}

			// The last verse has no following marker to flush it, so it is yielded here if it
			// holds tokens.
			if (verse.Tokens.Count > 0 && verseRef.InRange(verseStart, verseEnd, exact))
				yield return verse;
		}

		public VerseUsfm GetVerseUsfm(VerseRef verseRef, bool doMapIn, bool exact)
		{
			VerseTokens tokens = GetVerseTokens(verseRef, doMapIn, exact);
			return tokens?.ToVerseUsfm();
		}

		public string GetVerseUsfmText(VerseRef verseRef, bool doMapIn = true, bool exact = true)
		{
			return GetVerseUsfm(verseRef, doMapIn, exact)?.Usfm;
		}

		/// <summary>
		/// This method parses a provided string of USFM (untokenized verse text of one verse or
		/// more, or just a chapter number) and returns an enumeration of VerseUsfm objects representing the verses.
		/// </summary>
		public IEnumerable<VerseUsfm> VerseUsfm(string usfm, int bookNum, bool excludeStudyBibleContent = false)
		{
			if (string.IsNullOrEmpty(usfm))
				return Enumerable.Empty<VerseUsfm>();

			// The tokenizer needs the project and book to pick the stylesheet used for these
			// markers.
			List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, bookNum, usfm, false);
			return this.VerseUsfm(tokens, bookNum, excludeStudyBibleContent);
		}

		/// <summary>
		/// This method enumerates over all the verses in a chapter (if singleChapter is true) or the whole
		/// book (if singleChapter is false). Verses with no text are not returned.
		/// </summary>
		/// <param name="vref">The reference specifying the book/chapter for which to enumerate the verses.</param>
		/// <param name="singleChapter">If true only verses in the chapter containing the vref will be returned.</param>
		/// <param name="doMapIn">If true, text will be mapped from the source (or original) versification to the project's versification.</param>
		/// <param name="excludeStudyBibleContent">If true, content that the Study Bible feature may change is left out.</param>
		public IEnumerable<VerseUsfm> VerseUsfm(VerseRef vref, bool singleChapter, bool doMapIn, bool excludeStudyBibleContent = false)
		{
			List<UsfmToken> tokens = GetUsfmTokens(vref, singleChapter, doMapIn);
			return VerseUsfm(tokens, vref.BookNum, excludeStudyBibleContent);
		}

		public IEnumerable<VerseUsfm> VerseUsfm(List<UsfmToken> tokens, int bookNum, bool excludeStudyBibleContent = false)
		{
			var sb = new StringBuilder(1000);
			var curVerseRef = new VerseRef(bookNum, 1, 0, scrText.Settings.Versification);
			var curState = new ScrParserState(scrText, curVerseRef.Clone());
			bool meaningfulText = false;

			for (int i = 0; i < tokens.Count; i++)
			{
				curState.UpdateState(tokens, i, false);
				// The verse boundary is detected after UpdateState, so the marker token that
				// starts a verse is appended to the new verse, not the previous one.
				if (!Equals(curState.VerseRef, curVerseRef))
				{
					string tempText = sb.ToString();
					// Whitespace-only verses are dropped; when study content is excluded a verse
					// also needs at least one kept text token.
					if (tempText.Trim().Length > 0 && (!excludeStudyBibleContent || meaningfulText))
						yield return new VerseUsfm(curVerseRef, tempText);
					curVerseRef = curState.VerseRef.Clone();
					sb.Length = 0;
					meaningfulText = false;
				}

				// Leave out Study Bible end markers (\esbe, \ef*, \efe*, \ex*) and any markers between the beginning and ending markers
				if (!excludeStudyBibleContent || !IsContentStudyBiblesCanChange(curState, tokens[i]))
				{
					sb.Append(tokens[i].ToUsfm(false, true));
					meaningfulText |= tokens[i].Type == UsfmTokenType.Text;
				}
			}

			if (sb.Length > 0)
			{
				string tempText = sb.ToString();
				if (tempText.Trim().Length > 0 && (!excludeStudyBibleContent || meaningfulText))
					yield return new VerseUsfm(curVerseRef, tempText);
			}
		}

		/// <summary>
		/// Returns all verses after the given verse (which need not exist), including the tail end of the starting
		/// verse's text, if the starting verse is in the text, and any verses in subsequent chapters or books.
		/// </summary>
		public IEnumerable<VerseUsfm> VerseUsfmAfter(VerseRef startVerseRef)
		{
			// Whole book of the start reference, with mapping; only verses strictly after the
			// start are kept, so the start verse itself is not returned.
			foreach (VerseUsfm verse in this.VerseUsfm(startVerseRef, false, true))
			{
				if (verse.VerseRef > startVerseRef)
					yield return verse;
			}

			// Later books follow in the order of SelectedBookNumbers, so ascending book order
			// relies on that set's order.
			foreach (int bookNum in scrText.Settings.BooksPresentSet.SelectedBookNumbers)
			{
				if (bookNum > startVerseRef.BookNum)
				{
					foreach (VerseUsfm verse in this.VerseUsfm(new VerseRef(bookNum, 0, 0, scrText.Settings.Versification), 
						false, true))
					{
						yield return verse;
					}
				}
			}
		}

		/// <summary>
		/// Returns all verses before the given verse, (which need not exist), including the front end of the first
		/// verse's text, if the starting verse is in the text, and any verses in prior chapters or books.
		/// </summary>
		public IEnumerable<VerseUsfm> VerseUsfmBefore(VerseRef startVerseRef)
		{
			// Reverse() has to buffer the whole book before yielding, so this is slower to first
			// result than VerseUsfmAfter.
			foreach (VerseUsfm verse in VerseUsfm(startVerseRef, false, true).Reverse())
			{
				if (verse.VerseRef < startVerseRef)
					yield return verse;
			}

			foreach (int bookNum in scrText.Settings.BooksPresentSet.SelectedBookNumbers.Reverse())
			{
				if (bookNum < startVerseRef.BookNum)
				{
					foreach (VerseUsfm verse in VerseUsfm(new VerseRef(bookNum, 0, 0, scrText.Settings.Versification), false, true).Reverse())
						yield return verse;
				}
			}
		}

		public IEnumerable<VerseText> VerseText(int bookNum, int chapterNum, bool doMapIn)
		{
			// Chapter 0 means the whole book; the reference still uses chapter 1 because a chapter
			// 0 VerseRef is not wanted here.
			List<UsfmToken> tokens = GetUsfmTokens(
				new VerseRef(bookNum, (chapterNum > 0) ? chapterNum : 1, 0, scrText.Settings.Versification), chapterNum != 0, doMapIn);
			return VerseText(tokens, bookNum);
		}

		/// <summary>
		/// This method parses a provided string of USFM (untokenized verse text of one verse or more, or just a
		/// chapter number) and returns an enumeration of VerseText objects representing the verses.  
		/// </summary>
		public IEnumerable<VerseText> VerseText(string usfm, int bookNum)
		{
			List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, bookNum, usfm, false);
			return VerseText(tokens, bookNum);
		}

		private IEnumerable<VerseText> VerseText(List<UsfmToken> tokens, int bookNum)
		{
			var sb = new StringBuilder(1000);
			var curVerseRef = new VerseRef(bookNum, 1, 0, scrText.Settings.Versification);
			UsfmParserState curState = new UsfmParserState(scrText, scrText.ScrStylesheet(bookNum),
				curVerseRef.Clone());
			var parser = new UsfmParser(scrText, scrText.ScrStylesheet(bookNum), tokens, curState, null, false);

			while (parser.ProcessToken())
			{
				if (!Equals(curState.VerseRef, curVerseRef))
				{
					// Leading whitespace is trimmed, then // line-break and ~ marks become spaces.
					string tempText = StripNonTextMarks(UsfmToken.RegularizeSpaces(sb.ToString()).TrimStart());
					if (tempText.Trim().Length > 0)
						yield return new VerseText(curVerseRef, tempText);
					curVerseRef = curState.VerseRef.Clone();
					sb.Length = 0;
				}

				// Only verse text outside special text such as notes goes into the plain text.
				if (curState.IsVerseText && !curState.IsSpecialText && parser.Token.Type == UsfmTokenType.Text)
					sb.Append(parser.Token.Text);
			}

			// Unlike the loop, the final verse is yielded even when its text is only whitespace.
			if (sb.Length > 0)
			{
				string tempText2 = UsfmToken.RegularizeSpaces(sb.ToString());
				tempText2 = StripNonTextMarks(tempText2);
				yield return new VerseText(curVerseRef, tempText2);
			}
		}

		/// <summary>
		/// Gets the usfm text for a book that is cached and then saved in a dictionary.
		/// </summary>
		public string GetBookUsfm(int bookNum)
		{
			// GetUsfmTokens calls this while holding syncHandle; Monitor is reentrant, so the
			// nested lock works.
			lock (syncHandle)
			{
				if (!bookUsfmCache.TryGetValue(bookNum, out string bookUsfm))
				{
					var vref = new VerseRef(bookNum, 1, 0, scrText.Settings.Versification);
					ScrText text = scrText.GetJoinedText(vref.BookNum);
					// GetText with mapping on; this cached string feeds the mapped token path in
					// GetUsfmTokens.
					bookUsfmCache[bookNum] = bookUsfm = text.GetText(vref, false, true);
				}
				return bookUsfm;
			}
		}

		/// <summary>
		/// Gets all the tokens of a project book, no quick parse. Remember that if the tokens are modified
		/// that could affect caching as the method gives you back a reference.
		/// </summary>
		public List<UsfmToken> GetUsfmTokens(int bookNum)
		{
			var vref = new VerseRef(bookNum, 1, 0, scrText.Settings.Versification);

			return GetUsfmTokens(vref, false, true);
		}

		/// <summary>
		/// Gets the tokens of the chapter (if singleChapter is true) or the whole book without a quick parse.
		/// Remember that if the tokens are modified that could affect caching as the method gives you back a reference.
		/// </summary>
		public List<UsfmToken> GetUsfmTokens(VerseRef vref, bool singleChapter, bool doMapIn = true)
		{
			lock (syncHandle)
			{
				// Check if we've already parsed this and cached the results
				string key = GetCacheKey(vref.BookNum, vref.ChapterNum, singleChapter, doMapIn);
				// Cache is two-level: book number, then a key that also records chapter and
				// doMapIn, so ClearCacheForBook can drop one book at once.
				tokenCache.TryGetValue(vref.BookNum, out Dictionary<string, List<UsfmToken>> bookCache);
				if (bookCache != null && bookCache.TryGetValue(key, out List<UsfmToken> tokens))
					return tokens;

				ScrText text = scrText.GetJoinedText(vref.BookNum);
				if (text != null)
				{
					string usfm;
					if (!doMapIn)
						usfm = text.GetText(vref, singleChapter, false);
					else
					{
						usfm = GetBookUsfm(vref.BookNum);
						if (singleChapter)
						{
							// The mapped chapter is cut from the mapped whole book so verses moved
							// by versification mapping land in the right chapter.
							List<string> chapters = ScrText.SplitIntoChapters(text.Name, vref.BookNum, usfm);
							usfm = scrText.ProcessBookOrChapterText(usfm, chapters, true, vref.ChapterNum);
						}
					}

					tokens = UsfmToken.Tokenize(text, vref.BookNum, usfm, false);
				}
				else
				{
					// A missing joined text caches an empty list, so later calls also return empty
					// until caches are cleared.
					tokens = new List<UsfmToken>();
				}

				// Start a new cache if we don't have one yet for this book:
				if (bookCache == null)
					bookCache = new Dictionary<string, List<UsfmToken>>();
	
				// The cached list is the one returned; callers that modify it change what later
				// callers get.
				bookCache[key] = tokens;
				tokenCache[vref.BookNum] = bookCache;
	
				return tokens;
			}
		}

		/// <summary>
		/// Gets the text tokens for a given book and chapter (or the whole book if chapterNum is 0).
		/// </summary>
		public List<ParatextTextToken> GetTextTokens(int bookNum, int chapterNum, bool doMapIn,
			bool skipFigureCaption, bool skipFigureReference)
		{
			// chapterNum 0 means the whole book.
			List<UsfmToken> tokens = GetUsfmTokens(new VerseRef(bookNum, chapterNum, 0, scrText.Settings.Versification), chapterNum != 0, doMapIn);
			// The parser state starts at chapter 1 verse 0 whatever chapter was asked for, since
			// the tokens begin at a chapter or book start.
			return GetTextTokens(new VerseRef(bookNum, 1, 0, scrText.Settings.Versification), tokens, skipFigureCaption,
				skipFigureReference, false);
		}

		/// <summary>
		/// Tokenizes a given book and chapter.
		/// </summary>
		/// <param name="vref">The book and chapter containing the tokens</param>
		/// <param name="tokens">The book usfm tokens</param>
		/// <param name="markStudyBibleContent">Indicates whether to mark study bible content text tokens
		/// </param>
		/// <returns>A list of TextTokens that represent a given set of tokens.</returns>
		public List<ParatextTextToken> GetTextTokens(VerseRef vref, List<UsfmToken> tokens, bool skipFigureCaption = false,
			bool skipFigureReference = false, bool markStudyBibleContent = false)
		{
			var result = new List<ParatextTextToken>();

			// isPublishable, isNoteStart and isCellStart flag the first text token after a
			// paragraph, note or cell start and are reset once a token carries them.
			bool isPublishable = false;
			bool isNoteStart = false;
			bool isCellStart = false;
			bool inAddedContent = false;
			var state = new ScrParserState(scrText, vref);
			for (int i = 0; i < tokens.Count; i++)
			{
				state.UpdateState(tokens, i, false);
				if (state.NoteTag == null)
					isNoteStart = false;

				if (state.CellStart)
					isCellStart = true;

				switch (tokens[i].Type)
				{
				case UsfmTokenType.Paragraph:
					isPublishable = true;
					isNoteStart = false;
					break;
				case UsfmTokenType.Unknown:
					if (state.ParaStart)
					{
						isPublishable = true;
						isNoteStart = false;
					}

					// These markers are unknown in the stylesheet unless it has been updated:
					if (tokens[i].Marker == "_ADDBEG_")
						inAddedContent = true;
					else if (tokens[i].Marker == "_ADDEND_")
						inAddedContent = false;
					break;
				case UsfmTokenType.Note:
					isNoteStart = true;
					break;
				}

				switch (tokens[i].Type)
				{
				case UsfmTokenType.Text:
					if (state.IsPublishable || state.IsFigure)
					{
						TextType textType;
						if (state.NoteTag != null)
							textType = TextType.Note;
						else if (state.IsVerseText)
							textType = TextType.Verse;
						else
							textType = TextType.Other;
						if (state.IsFigure)
						{
							var text = tokens[i].Text;
							// A figure's caption text follows its \fig token, whose "ref"
							// attribute holds the figure reference; this assumes the text is not
							// the first token.
							var reference = tokens[i - 1].GetAttribute("ref");
							ScrTag figureTag = state.ScrStylesheet.GetTag("fig");

							if (!skipFigureCaption && !string.IsNullOrEmpty(text))
							{
								result.Add(new ParatextTextToken(text, state.VerseRef, state.VerseOffset,
									state.ParaTag, state.NoteTag, figureTag, textType, isPublishable, isNoteStart,
									isCellStart, state.InSideBar, state.InStudyBibleContent));
							}

							if (!skipFigureReference && !string.IsNullOrEmpty(reference))
							{
								result.Add(new ParatextTextToken(reference, state.VerseRef, state.VerseOffset, state.ParaTag, state.NoteTag,
									figureTag, textType, isPublishable, isNoteStart, isCellStart, state.InSideBar, state.InStudyBibleContent));
							}
						}
						else
						{
							if (isPublishable && IsSectionParagraph(state))
								textType = TextType.Section;
							bool markTokenContent = markStudyBibleContent && (inAddedContent || state.InSideBar ||
								InExtendedNote(state));
							result.Add(new ParatextTextToken(tokens[i].Text, state.VerseRef, state.VerseOffset, state.ParaTag,
								state.NoteTag, state.CharTag, textType, isPublishable, isNoteStart, isCellStart,
								state.InSideBar, markTokenContent));
						}

						isNoteStart = false;
						isPublishable = false;
						isCellStart = false;
					}
					break;
				case UsfmTokenType.Chapter:
					result.Add(new ParatextTextToken(tokens[i].Data, state.VerseRef, state.VerseOffset, state.ParaTag,
						state.NoteTag,
						state.CharTag, TextType.ChapterNumber, isPublishable, isNoteStart, isCellStart, state.InSideBar,
						false));
					break;
				case UsfmTokenType.Verse:
					result.Add(new ParatextTextToken(tokens[i].Data, state.VerseRef, state.VerseOffset,
						state.ParaTag, state.NoteTag, state.CharTag, TextType.VerseNumber,
						isPublishable, isNoteStart, isCellStart, state.InSideBar, false));
					break;
				case UsfmTokenType.Book:
				case UsfmTokenType.Paragraph:
				case UsfmTokenType.Character:
				case UsfmTokenType.Note:
				case UsfmTokenType.End:
					break;
				}

				if (state.IsPublishable)
				{
					// If a paragraph or note starts with no text after it, an empty token is added
					// just after the marker so the start is still represented.
					if (isPublishable && i < tokens.Count - 1 && tokens[i + 1].Type != UsfmTokenType.Text)
					{
						result.Add(new ParatextTextToken(string.Empty, state.VerseRef, state.VerseOffset + tokens[i].ToUsfm(false, true).Length,
							state.ParaTag, state.NoteTag, state.CharTag, TextType.Verse, isPublishable, isNoteStart, isCellStart, state.InSideBar,
							state.InStudyBibleContent));
						isPublishable = false;
					}

					if (isNoteStart && i < tokens.Count - 1 && tokens[i + 1].Type != UsfmTokenType.Text)
					{
						result.Add(new ParatextTextToken(string.Empty, state.VerseRef, state.VerseOffset + tokens[i].ToUsfm(false, true).Length,
							state.ParaTag, state.NoteTag, state.CharTag, TextType.Note, isPublishable, isNoteStart, isCellStart, state.InSideBar,
							state.InStudyBibleContent));
						isNoteStart = false;
					}
				}
			}

			// Neighbour links are set after the list is complete so inserted empty tokens are
			// linked too.
			for (int i = 0; i < result.Count; i++)
			{
				result[i].PrevToken = i > 0 ? result[i - 1] : null;
				result[i].NextToken = i < result.Count - 1 ? result[i + 1] : null;
			}
			return result;
		}

		public string GetVerseTextSafe(VerseRef verseRef)
		{
			return verseTextCache.GetVerseTextSafe(verseRef);
		}

		/// <summary>
		/// Gets the portion of verse text visible in the UI with no footnote or cross reference text.
		/// </summary>
		public string GetVerseText(VerseRef verseRef)
		{
			return verseTextCache.GetVerseText(verseRef);
		}

		public bool VerseExists(VerseRef verseRef)
		{
			return verseTextCache.VerseExists(verseRef);
		}

		/// <summary>
		/// Gets the verse text, including any headings, footnotes, and cross references found anywhere in the verse.
		/// </summary>
		public string GetVerseTextAllSegments(VerseRef verseRef)
		{
			return verseTextCache.GetVerseTextAllSegments(verseRef);
		}

		/// <summary>
		/// Given a portion of USFM that may contain verses both inside and outside of the given range, this
		/// method will return the portion of the USFM representing the text of the verses in the range.  The
		/// beginning or end of the returned text may split within a verse.
		/// </summary>
		/// <param name="usfm">front or end portion of USFM text</param>
		/// <param name="usfmVerse">the verse ref of the first verse in the usfm string</param>
		/// <param name="startVerse">the verse ref of the first verse to return</param>
		/// <param name="endVerse">the verse ref of the last verse to return</param>
		public string ExtractVerseRangeUsfm(string usfm, VerseRef usfmVerse, VerseRef startVerse, VerseRef endVerse)
		{
            List<UsfmToken> tokens = UsfmToken.Tokenize(scrText, usfmVerse.BookNum, usfm, false);
			var usfmToKeep = new StringBuilder();
			VerseRef vref = usfmVerse.Clone();
			// Chapter and verse markers update vref before the range test, so each marker is kept
			// with the verse it starts.
			for (var i = 0; i < tokens.Count; i++)
			{
				UsfmToken token = tokens[i];
				if (token.Type == UsfmTokenType.Verse)
					vref.Verse = token.Data;
				else if (token.Type == UsfmTokenType.Chapter)
				{
					vref.Chapter = token.Data;
					vref.VerseNum = 0;
				}

				if (vref >= startVerse && vref <= endVerse)
					usfmToKeep.Append(tokens[i].ToUsfm(false, true));
			}

			return usfmToKeep.ToString();
		}

		public void ClearCaches()
		{
			// VerseTextCache is cleared outside syncHandle.
			verseTextCache.Clear();
			lock (syncHandle)
			{
				tokenCache.Clear();
				bookUsfmCache.Clear();
			}
		}

		/// <summary>
		/// Each call advances the passed state; a fresh state is needed per enumeration.
		/// </summary>
		public static IEnumerable<ScriptureSelection> GetPublishableRanges(List<UsfmToken> tokens, ScrParserState state)
		{
			for (int i = 0; i < tokens.Count; i++)
			{
				state.UpdateState(tokens, i, false);

				if (IsPublishableToken(tokens[i], state))
				{
					yield return new ScriptureSelection(state.VerseRef, tokens[i].Text, state.VerseOffset);
				}
			}
		}

		public static IEnumerable<int> GetPublishableTokenIndices(List<UsfmToken> tokens, ScrParserState state)
		{
			for (int i = 0; i < tokens.Count; i++)
			{
				state.UpdateState(tokens, i, false);

				if (IsPublishableToken(tokens[i], state))
				{
					yield return i;
				}
			}
		}

		/// <summary>
		/// Copy of ClearCaches, but only for a particular book number
		/// </summary>
		internal void ClearCacheForBook(int bookNum)
		{
			lock (syncHandle)
			{
				verseTextCache.ClearCacheForBook(bookNum);
				tokenCache.Remove(bookNum);
				bookUsfmCache.Remove(bookNum);
			}
		}

		public List<VerseRef> GetVersesInText(VerseRef vRef, bool byChapter)
		{
			vRef = vRef.Clone();
			vRef.ChangeVersification(scrText.Settings.Versification);

			List<UsfmToken> tokens = GetUsfmTokens(vRef, byChapter, true);
			var verseList = new List<VerseRef>();
			var curVerse = new VerseRef(vRef.BookNum, 1, 0, vRef.Versification);
			foreach (UsfmToken tok in tokens)
			{
				if (tok.Type == UsfmTokenType.Chapter && tok.HasData)
					curVerse.Chapter = tok.Data;
				else if (tok.Type == UsfmTokenType.Verse && tok.HasData)
				{
					curVerse.Verse = tok.Data;
					verseList.Add(curVerse.Clone());
				}
			}

			return verseList;
		}

		/// <summary>
		/// Gets whether a given text is a Study Bible note
		/// </summary>
		public static bool InExtendedNote(UsfmParserState state)
		{
			var noteTag = state.NoteTag;
			return noteTag != null && StudyBibleUtils.IsExtendedFootnoteMarker(noteTag.Marker);
		}

		private static readonly Regex nonTextMarksRegex = new Regex(@"(\s*//\s*|~)", RegexOptions.Compiled);
		private static readonly string[] introSectionMarkers = { "imt", "imt1", "imt2", "imt3",
			"imt4", "imte", "imte1", "imte2", "is", "is1", "is2", "iot" };

		/// <summary>
		/// Returns true if the specified token is definitely publishable
		/// </summary>
		private static bool IsPublishableToken(UsfmToken token, ScrParserState state)
		{
			if (state.NoteTag != null)
			{
				// In cross references only \xq quoted text counts as publishable; other note types
				// fall through to the style checks.
				if (state.NoteTag.Marker == "x" || state.NoteTag.Marker == "ex")
				{
					// If we are in a cross reference only text in a quoted passage character style is publishable
					if (!string.Equals(state.CharTag?.Marker, "xq", StringComparison.OrdinalIgnoreCase))
						return false;
				}
			}
			if (state.CharTag != null && skippedCharStyles.Contains<string>(state.CharTag.Marker))
				return false;
			if (state.ParaTag != null && skippedParaStyles.Contains<string>(state.ParaTag.Marker))
				return false;
			return token.Type == UsfmTokenType.Text && state.IsPublishable;
		}

		private static bool IsSectionParagraph(ScrParserState state)
		{
			if (state.ParaTag == null)
				return false;
			if (state.ParaTag.TextType == ScrTextType.scSection)
				return true;
			return introSectionMarkers.Contains(state.ParaTag.Marker);
		}

		/// <summary>
		/// Listens for a change to the scripture text and force the caches to be re-cached
		/// </summary>
		private void ChangeListener(WriteLock writeLock, WriteScope writeScope)
		{
			if (scrText.IsDisposed)
				return;

			// Make sure some text in this project changed
			if (!writeScope.Overlaps(WriteScope.ProjectText(scrText, 0, 0)) &&
				!writeScope.Overlaps(WriteScope.ProjectText(scrText.SettingsScrText, 0, 0)) &&
				!WriteScope.ProjectFile(scrText, "StudyBibleAdditions.xml").Contains(writeScope))
				return;

			// If the change involved more than one book, then we need to clear all of our book
			// usfm caches. Otherwise, just clear the specific book
			int bookNum = writeScope.BookNum;
			if (bookNum == 0)
				ClearCaches();
			else
				ClearCacheForBook(bookNum);
		}

		internal static string StripNonTextMarks(string str)
		{
			return nonTextMarksRegex.Replace(str, " ");
		}

		private readonly ScrText scrText;
		private readonly object syncHandle = new object();
		private readonly Dictionary<int, string> bookUsfmCache = new Dictionary<int, string>();
		private readonly Dictionary<int, Dictionary<string, List<UsfmToken>>> tokenCache = new Dictionary<int, Dictionary<string, List<UsfmToken>>>();

		private static string GetCacheKey(int bookNum, int chapterNum, bool singleChapter, bool doMapIn)
		{
			// Example: book 40, chapter 5, single chapter, mapped gives "40/5/True"; a whole-book
			// key "40/True" ignores the chapter.
			return singleChapter ? bookNum + "/" + chapterNum + "/" + doMapIn : bookNum + "/" + doMapIn;
		}

		private readonly VerseTextCache verseTextCache;

		private static string[] skippedCharStyles = { "fr", "xt", "rq", "ior", "jmp" };
		private static string[] skippedParaStyles = { "r", "sr", "mr" };

		private readonly string[] studyBibleEndMarkers = { "esbe", "ef*", "efe*", "ex*" };

		/// <summary>
		/// Gets whether the given token or substring is or is in a token that the
		/// Study Bible feature may change
		/// </summary>
		private bool IsContentStudyBiblesCanChange(ScrParserState state, UsfmToken curToken)
		{
			// Study Bible end markers are dropped even where the text around them would be kept.
			if (studyBibleEndMarkers.Contains(curToken.Marker))
				return true;
			if (!state.IsPublishable)
				return true;
			if (state.InSideBar)
				return true;
			if (state.NoteTag != null && StudyBibleUtils.IsExtendedFootnoteMarker(state.NoteTag.Marker))
				return true;
			// Titles, section headings and other non-verse paragraphs are treated as study
			// content.
			if (state.ParaTag != null && (state.ParaTag.TextType == ScrTextType.scTitle
				|| state.ParaTag.TextType == ScrTextType.scOther
				|| state.ParaTag.TextType == ScrTextType.scSection))
			{
				return true;
			}
			return false;
		}
	}
}
