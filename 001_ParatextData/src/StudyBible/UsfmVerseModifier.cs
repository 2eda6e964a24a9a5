using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PtxUtils;
using SIL.Scripture;
using UnicodeHelper;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// Edits a verse's token list in place, and can spill into the book token list. Indices from
	/// lists filtered of temporary tokens are turned back into indices of the full list through
	/// MapIndex before inserting.
	/// </summary>
	public static class UsfmVerseModifier
	{
		public static IEnumerable<UsfmToken> MarkAsTemporaryTokens(this IEnumerable<UsfmToken> tokens)
		{
			return tokens.Select(x => new TemporaryUsfmToken(x));
		}

		/// <summary>
		/// This overload returns a materialized list, so callers can index it and insert it more
		/// than once without enumerating again.
		/// </summary>
		public static List<UsfmToken> MarkAsTemporaryTokens(this List<UsfmToken> tokens)
		{
			return tokens.Select(x => new TemporaryUsfmToken(x)).Cast<UsfmToken>().ToList();
		}

		public static List<UsfmToken> MarkAsNeedingRemovingTokens(this List<UsfmToken> tokens)
		{
			return tokens.Select(x => new MarkedAsDeletedUsfmToken(x)).Cast<UsfmToken>().ToList();
		}

		/// <summary>
		/// Inserts the <paramref name="usfmToInsert"/> into the text token that holds <paramref name="beforeContext"/>
		/// or, if that is null or empty, <paramref name="afterContext"/>.
		/// </summary>
		/// <remarks>
		/// The token to split is determined by comparing the token text to <paramref name="beforeContext"/>
		/// or to <paramref name="afterContext"/> if the first is null or empty. The token to split must contain
		/// <paramref name="beforeContext"/> or <paramref name="afterContext"/> as follows:
		/// if only <paramref name="afterContext"/> is supplied, i.e. beforeContext is null or empty it's a beforeContext insert.
		/// if ONLY beforeContext is supplied OR both are supplied it's an after beforeContext insert.
		/// For <paramref name="duplicateIndex"/> see the docs for <see cref="StudyBibleUtils.GetTextUsfmToken"/> 
		/// if <paramref name="markTokensAsTemporary"/> is set to true, all added tokens will be marked as temporary.
		/// </remarks>
		public static bool Insert(ScrText baseText, List<UsfmToken> verseUsfmTokens, string beforeContext, string afterContext,
			string usfmToInsert, uint duplicateIndex = 0, bool markTokensAsTemporary = false, bool? start = null)
		{
			if (usfmToInsert == null)
				return false;
			// A non-empty beforeContext wins. If both are empty strings the empty string is used,
			// and only when both are null does the check below throw.
			var actualContext = !string.IsNullOrEmpty(beforeContext) ? beforeContext :
				(!string.IsNullOrEmpty(afterContext) ? afterContext : beforeContext ?? afterContext);
			if (actualContext == null)
				throw new ArgumentException("either beforeContext or afterContext must be set.");
			// Normalized to the project's form so it compares equal to the normalized verse text.
			actualContext = StringUtils.Normalize(actualContext, baseText.Settings.NormalizationForm, false);
			// With no explicit start, the insert goes before the word when only afterContext was
			// given and after it when beforeContext was given.
			start = start ?? string.IsNullOrEmpty(beforeContext);
			// Footnotes and study-bible tokens are removed so their text cannot match the context.
			// Temporary tokens are removed unless this edit is itself temporary.
			var textTokens = StudyBibleUtils.RemoveAllSBAndFootNoteTokens(
					StudyBibleUtils.RemoveAllTemporaryTokens(verseUsfmTokens, markTokensAsTemporary)).ToArray();
			int charOffsetOfWord;
			int verseOffset;
			var textToken = StudyBibleUtils.GetTextUsfmToken(baseText.CharacterCategorizer, textTokens, actualContext, duplicateIndex,
				start.Value, out charOffsetOfWord, out verseOffset);
			if (textToken == null)
				return false;		// Desired word not in text
			var stylesheet = baseText.DefaultStylesheet;
			// Tokenized with false here but with true in InsertAtEnd and InsertBefore, so the
			// three paths may split the inserted USFM differently.
			var tokensToInsert = UsfmToken.Tokenize(stylesheet, usfmToInsert, false);
			tokensToInsert = markTokensAsTemporary ? tokensToInsert.MarkAsTemporaryTokens() : tokensToInsert;
			InsertTokensInTextToken(verseUsfmTokens, textToken, charOffsetOfWord, tokensToInsert);
			return true;
		}

		public static bool InsertAtEnd(ScrText baseText, List<UsfmToken> verseUsfmTokens, string usfmToInsert, bool markTokensAsTemporary = false)
		{
			if (usfmToInsert == null)
				return false;
			var tokens = StudyBibleUtils.RemoveAllTemporaryTokens(verseUsfmTokens, markTokensAsTemporary).ToArray();
			// Throws when every token is filtered out, because Last has nothing to return.
			var lastToken = tokens.Last();
			var stylesheet = baseText.DefaultStylesheet;
			var tokensToInsert = UsfmToken.Tokenize(stylesheet, usfmToInsert, true);
			tokensToInsert = markTokensAsTemporary ? tokensToInsert.MarkAsTemporaryTokens() : tokensToInsert;
			// Looked up by value in the unfiltered list so the new tokens follow the last kept
			// token and come before any trailing temporary tokens.
			var posToInsert = verseUsfmTokens.IndexOf(lastToken);
			verseUsfmTokens.AddRange(posToInsert + 1, tokensToInsert);
			return true;
		}

		/// <summary>
		/// If the verseUsfmTokens have <paramref name="textContext"/> text token inserts <paramref name="usfmToInsert"/>'s
		/// token before it.
		/// For <paramref name="duplicateIndex"/> see the docs for <see cref="StudyBibleUtils.GetTextUsfmToken"/> 
		/// for <see cref="markTokensAsTemporary"/> see docs for <see cref="Insert"/> 
		/// </summary>
		public static bool InsertBefore(ScrText baseText, List<UsfmToken> verseUsfmTokens, string textContext, string usfmToInsert,
			uint duplicateIndex = 0, bool markTokensAsTemporary = false)
		{
			var textTokens = StudyBibleUtils.RemoveAllSBAndFootNoteTokens(
				StudyBibleUtils.RemoveAllTemporaryTokens(verseUsfmTokens, markTokensAsTemporary)).ToArray();
			int charOffsetOfWord, verseOffset;
			var textToken = StudyBibleUtils.GetTextUsfmToken(baseText.CharacterCategorizer, textTokens, textContext, duplicateIndex,
				true, out charOffsetOfWord, out verseOffset);
			if (textToken == null)
				return false;		// Desired word not in text
			var stylesheet = baseText.DefaultStylesheet;
			var tokensToInsert = UsfmToken.Tokenize(stylesheet, usfmToInsert, true);
			tokensToInsert = markTokensAsTemporary ? tokensToInsert.MarkAsTemporaryTokens() : tokensToInsert;
			InsertTokensInTextToken(verseUsfmTokens, textToken, charOffsetOfWord, tokensToInsert);
			return true;
		}
		
		/// <summary>
		/// Attaches USFM (footnoteUsfm or crossReferenceUsfm) to the selected text (by referring to the undoUsfm settings).
		/// The undoUsfm defines where the selection starts and ends, as well as where the footnote should eventually
		/// be attached. Either beforeAttachmentContext or afterAttachmentContext can be null, but we must always know where
		/// we're attaching the footnote.
		/// </summary>
		public static bool InsertAtSelection(ScrText additionsScrText, List<UsfmToken> verseUsfmTokens, int startPos,
			string beforeContext, string selectedText, string afterContext, bool? placeCallerBeforeSelection, string usfmToInsert,
			bool markTokensAsTemporary = false)
		{
			// Runs before the check so that a selection at a token boundary has a text token to
			// split. This mutates the list even when the method then returns false.
			StudyBibleUtils.AddEmptyTextTokensWhereNeeded(verseUsfmTokens);
			int splitPos;
			UsfmToken start;
			if (!CanInsertAtSelection(verseUsfmTokens, startPos, placeCallerBeforeSelection, beforeContext, selectedText, afterContext, 
				markTokensAsTemporary, out splitPos, out start))
			{
				return false;
			}

			var tokensToInsert = UsfmToken.Tokenize(additionsScrText.DefaultStylesheet, usfmToInsert, true);
			tokensToInsert = markTokensAsTemporary ? tokensToInsert.MarkAsTemporaryTokens() : tokensToInsert;
			InsertTokensInTextToken(verseUsfmTokens, start, splitPos, tokensToInsert, true);
			return true;
		}

		public static bool CanInsertAtSelection(List<UsfmToken> verseUsfmTokens, int startPos, bool? placeCallerBeforeSelection, 
			string beforeContext, string selectedText, string afterContext, bool markTokensAsTemporary, 
			out int splitPos, out UsfmToken start)
		{
			var tokens = StudyBibleUtils.RemoveAllSBAndFootNoteTokens(
				StudyBibleUtils.RemoveAllTemporaryTokens(verseUsfmTokens, markTokensAsTemporary)).ToList();
			var verseText = UsfmToken.ToUsfm(tokens).TrimEnd(new [] { '\r', '\n' });

			beforeContext = beforeContext ?? "";
			// U+FFFC stands for an embedded object in the contexts and has no counterpart in the
			// verse text. It is stripped, and startPos is reduced by the number removed.
			var invisibleCharString = '\uFFFC'.ToString();
			var bcValid = beforeContext.Replace(invisibleCharString, "");
			var selText = selectedText ?? "";
			var afterCtx = (afterContext ?? "").Replace(invisibleCharString, "");
			// For example, startPos 10 with a beforeContext of 4 chars, one of them U+FFFC, gives
			// pos 9.
			var pos = startPos - beforeContext.Length + bcValid.Length;
			
			if (selText == "" && bcValid.EndsWith(' ') && afterCtx.StartsWith(' '))
			{
				afterContext = afterContext?.TrimStart();
				afterCtx = afterCtx.TrimStart();
			}
			
			int afterPos;
			StringUtils.MatchAndReviseContexts(verseText, beforeContext, selectedText, afterContext,
				startPos, null, false, false, false, ref bcValid, ref selText, ref afterCtx, ref pos, out afterPos);
			splitPos = -1;
			// A null placeCallerBeforeSelection means the caller goes after the selection.
			var posToSplitAt = (placeCallerBeforeSelection ?? false) ? pos : afterPos;
			// A non-empty beforeContext that resolves to position 0 fails the match rather than
			// splitting at the verse start.
			start = beforeContext.Length == 0 || posToSplitAt > 0 ? StudyBibleUtils.GetTextTokenAtPosition(tokens, posToSplitAt, out splitPos) : null;
			if (start == null)
			{
				return false;
			}

			// It's possible that splitPos is in the middle of an odd surrogate. If this is the case, insert it before the odd surrogate.
			if (splitPos > 0 && splitPos < start.Text.Length && char.IsLowSurrogate(start.Text[splitPos]))
			{
				// Shift over 1 character
				splitPos--;
			}

			return start != null;
		}

		/// <summary>
		/// Returns the first word (according to the <paramref name="characterCategorizer"/>) in the first paragraph of a verse.
		/// The offset returned is the offset of the returned word in the first paragraph of the <paramref name="verseUsfmTokens"/>,
		/// not only the first paragraph token;
		/// </summary>
		public static string FirstWordAfterFirstParagraphInVerse(CharacterCategorizer characterCategorizer,
			List<UsfmToken> verseUsfmTokens, out int offset)
		{
			offset = 0;
			verseUsfmTokens = StudyBibleUtils.RemoveAllSBAndFootNoteTokens(verseUsfmTokens).ToList();
			// Skips text tokens that are empty or whitespace only, which would otherwise yield no
			// word.
			Func<IEnumerable<UsfmToken>, UsfmToken> getFirstTextTokenFunc = enumerable => enumerable.FirstOrDefault(
				x => x.Type == UsfmTokenType.Text && !string.IsNullOrEmpty(x.Text) && !string.IsNullOrEmpty(x.Text.Trim()));
			var tokensAfterParagraph = verseUsfmTokens.SkipWhile(x => x.Type != UsfmTokenType.Paragraph).ToList();
			// Falls back to the whole verse when no paragraph marker precedes any text.
			var token = getFirstTextTokenFunc(tokensAfterParagraph) ?? getFirstTextTokenFunc(verseUsfmTokens);
			if (token == null)
				return null;
			// The offset is that of the token within the filtered verse tokens, not of the word
			// inside the token.
			offset = StudyBibleUtils.VerseOffsetOfToken(verseUsfmTokens, token);
			var text = StudyBibleUtils.SplitTextIntoWords(characterCategorizer, token.Text).FirstOrDefault();
			if (text != null)
				text = StringUtils.TrimWhiteSpaceAndPunctuation(text);
			return text;
		}

		/// <summary>
		/// If the verseUsfmTokens have <paramref name="textContext"/> text token inserts <paramref name="usfmToInsert"/>'s
		/// token before the previous paragraph marker for the places where this previous paragraph placement
		/// should cross a chapter boundary. For <paramref name="duplicateIndex"/> see the docs for
		/// <see cref="StudyBibleUtils.GetTextUsfmToken"/> for <see cref="markTokensAsTemporary"/> see docs for <see cref="Insert"/> 
		/// </summary>
		public static bool InsertBeforePreviousParaMarker(ScrText baseText, List<UsfmToken> verseUsfmTokens,
			List<UsfmToken> bookTokens, VerseRef verseRef, string textContext, string usfmToInsert,
			uint duplicateIndex = 0, bool markTokensAsTemporary = false)
		{
			var isTextContextEmpty = string.IsNullOrEmpty(textContext);

			var textTokens = StudyBibleUtils.RemoveAllSBAndFootNoteTokens(
				StudyBibleUtils.RemoveAllTemporaryTokens(verseUsfmTokens, markTokensAsTemporary)).ToArray();

			// If the footnote is being attached before a given word, the word must be preceded by a space, since the marker
			// is generally zero-width and inserted before the word, not after (NB: this could be smarter, since there may be
			// feature adjustments to the footnote marker).
			//
			// If the footnote is being attached before a given word, and that word is the last word in the verse, there
			// should be a zero-length Text token at the end of the verse, and this logic doesn't apply.
			if (isTextContextEmpty && textTokens.Any(x => (x.Type == UsfmTokenType.Text && string.IsNullOrEmpty(x.Text))))
				return false;

			// With an empty context the search starts from the last token, so the last paragraph
			// marker in the verse is taken.
			var textAfterParaPos = verseUsfmTokens.Count - 1;
			UsfmToken paragraphToken;
			if (isTextContextEmpty)
			{
				paragraphToken = textTokens.LastOrDefault(x => x.Type == UsfmTokenType.Paragraph);
			}
			else
			{
				int charOffsetOfWord;
				int verseOffset;
				var textToken = StudyBibleUtils.GetTextUsfmToken(baseText.CharacterCategorizer, textTokens,
					textContext, duplicateIndex, false, out charOffsetOfWord, out verseOffset);
				if (textToken == null || verseOffset == -1)
					return false;		// desired word could not be found
				// verseOffset counts tokens without temporaries, so it is mapped to a start point
				// for IndexOf in the full list.
				var verseTokensOffset = MapIndex(verseUsfmTokens, verseOffset);
				textAfterParaPos = verseUsfmTokens.IndexOf(textToken, verseTokensOffset);
				// Only paragraph markers before the word count.
				paragraphToken = textTokens.Take(verseOffset).LastOrDefault(x => x.Type == UsfmTokenType.Paragraph);
			}

			var stylesheet = baseText.DefaultStylesheet;
			var tokensToInsert = UsfmToken.Tokenize(stylesheet, usfmToInsert, false);
			tokensToInsert = markTokensAsTemporary ? tokensToInsert.MarkAsTemporaryTokens() : tokensToInsert;

			var bookTokensWithoutTemporaryTokens = StudyBibleUtils.RemoveAllTemporaryTokens(bookTokens, markTokensAsTemporary).ToList();
			// Verse 0 is chapter-introduction material, so the search starts at the book start.
			// Otherwise First throws when the chapter marker is missing.
			var firstVerseTokenIndex = verseRef.VerseNum == 0 ? 0 :
				bookTokensWithoutTemporaryTokens.IndexOf(bookTokensWithoutTemporaryTokens.First(x => x.Marker == "c"
					&& x.Data == verseRef.ChapterNum.ToString(CultureInfo.InvariantCulture)));

			// No paragraph marker inside the verse, so the previous one is looked for in the book,
			// from the chapter marker up to the verse's first token, and the insert goes into
			// bookTokens instead.
			if (paragraphToken == null)
			{
				if (verseRef.VerseNum == 0)
					return false;	// This is the only way this token should not be able to be found.

				var verseToken = verseUsfmTokens.First();
				paragraphToken = bookTokensWithoutTemporaryTokens
					.SkipWhile(x => x?.Marker != "c" || x?.Data != verseRef.ChapterNum.ToString(CultureInfo.InvariantCulture))
					.TakeWhile(x => !x.Equals(verseToken)).LastOrDefault(x => x.Type == UsfmTokenType.Paragraph);
				if (paragraphToken == null)
					return false;		// Couldn't find the desired word
				var mappedPlaceIndex = MapIndex(bookTokens,
					bookTokensWithoutTemporaryTokens.LastIndexOf(paragraphToken, bookTokensWithoutTemporaryTokens.IndexOf(verseToken, firstVerseTokenIndex)));
				bookTokens.InsertRange(mappedPlaceIndex, tokensToInsert);
				return true;
			}

			var initialCount = verseUsfmTokens.Count;
			// Searches backwards from the word, so the insert goes before the nearest preceding
			// matching paragraph token.
			var index = verseUsfmTokens.LastIndexOf(paragraphToken, textAfterParaPos);
			if (index < 0)				// Couldn't find the desired word
				return false;
			verseUsfmTokens.InsertRange(index, tokensToInsert);
			// globalVerseIndex is the index of the verse's first token in the book tokens.
			// If not found, we'll end up with -1
			var globalVerseIndex = bookTokensWithoutTemporaryTokens.IndexOf(verseUsfmTokens.First(), firstVerseTokenIndex);
			if (globalVerseIndex == -1)
				return false;
			var mappedIndex = MapIndex(bookTokens, globalVerseIndex);
			// The bookTokens may have removed tokens that are still in the verseUsfmTokens list. Remove the verses from the
			// bookTokens list and reinsert new verses.
			StudyBibleUtils.RemoveRange(bookTokens, mappedIndex, initialCount, false);
			bookTokens.AddRange(mappedIndex, verseUsfmTokens);
			return true;
		}

		public static bool InsertBeforeParaMarker(ScrText scrText, List<UsfmToken> verseUsfmTokens,
			string marker, string usfmToInsert, uint duplicateIndex = 0, bool markTokensAsTemporary = false)
		{
			// GetMarkers may set marker to null when the input cannot be used.
			StudyBibleUtils.GetMarkers(ref marker);
			if (marker == null)
				return false;
			var paragraphTokens = StudyBibleUtils.RemoveAllTemporaryTokens(verseUsfmTokens, markTokensAsTemporary)
				.Select((v, i) => new {Token = v, Index = i})
				.Where(t => StudyBibleUtils.IsValidForAddParagraph(t.Token) && t.Token.Marker == marker).ToArray();
			// duplicateIndex is zero-based, so N matches allow indexes 0 to N-1.
			if (paragraphTokens.Length <= duplicateIndex)
				return false;
			var stylesheet = scrText.DefaultStylesheet;
			var tokensToInsert = UsfmToken.Tokenize(stylesheet, usfmToInsert, true);
			tokensToInsert = markTokensAsTemporary ? tokensToInsert.MarkAsTemporaryTokens() : tokensToInsert;
			verseUsfmTokens.InsertRange(MapIndex(verseUsfmTokens, paragraphTokens[duplicateIndex].Index), tokensToInsert);
			return true;
		}

		/// <summary>
		/// Maps an <paramref name="index"/> counted without the temporary tokens to the corresponding index in
		/// <paramref name="tokens"/> and throws an ArgumentException if the index is negative. If the
		/// <paramref name="index"/> is unable to be mapped, the last index is returned as a fallback.
		/// </summary>
		internal static int MapIndex(List<UsfmToken> tokens, int index)
		{
			if (index < 0)
				throw new ArgumentException("index should >= 0");
			var tokensCount = tokens.Count;
			// An empty list yields 0 without checking the index.
			if (tokensCount == 0)
				return 0;
			for (var i = 0; i < tokensCount; i++)
			{
				if (!(tokens[i] is TemporaryUsfmToken))
				{
					index--;
					if (index == -1)
						return i;
				}
			}

			return tokensCount - 1;
		}

		/// <summary>
		/// Replaces the <paramref name="duplicateIndex"/> occurrence of <paramref name="marker"/> in the
		/// <paramref name="verseUsfmTokens"/> with the given <paramref name="usfmToReplace"/>. The <paramref name="marker"/>
		/// may repeat (it does not need to start with \ and end with *). If the <paramref name="usfmToReplace"/> is
		/// null or empty, the <paramref name="marker"/> is removed and nothing is added instead.
		/// </summary>
		public static bool ReplaceParagraph(ScrText scrText, List<UsfmToken> verseUsfmTokens, string marker,
			string usfmToReplace, uint duplicateIndex = 0, bool markTokensAsTemporary = false)
		{
			int indexToRemove, tokenCountToRemove;
			if (!ReplaceParagraphTokenRange(verseUsfmTokens, marker, duplicateIndex, markTokensAsTemporary,
				out indexToRemove, out tokenCountToRemove))
			{
				return false;
			}
			StudyBibleUtils.RemoveRange(verseUsfmTokens, indexToRemove, tokenCountToRemove, markTokensAsTemporary);
			if (string.IsNullOrEmpty(usfmToReplace))
				return true;

			var stylesheet = scrText.DefaultStylesheet;
			var tokensToInsert = UsfmToken.Tokenize(stylesheet, usfmToReplace, true);
			tokensToInsert = markTokensAsTemporary ? tokensToInsert.MarkAsTemporaryTokens() : tokensToInsert;
			verseUsfmTokens.InsertRange(indexToRemove, tokensToInsert);
			return true;
		}

		public static bool ReplaceParagraphTokenRange(List<UsfmToken> verseUsfmTokens, string marker, uint duplicateIndex,
			bool markTokensAsTemporary,
			out int firstParagraphIndexMappedToVerseUsfmTokens, out int tokensRemoveCount)
		{
			// marker may name a run of paragraph markers. paraMarkers lists them in order, and
			// marker becomes the first one.
			var paraMarkers = StudyBibleUtils.GetMarkers(ref marker);
			firstParagraphIndexMappedToVerseUsfmTokens = -1;
			tokensRemoveCount = -1;
			if (marker == null)
				return false;
			var paragraphTokens = StudyBibleUtils.RemoveAllTemporaryTokens(verseUsfmTokens, markTokensAsTemporary)
				.Select((v, i) => new {Token = v, Index = i})
				.Where(t => t.Token.Type == UsfmTokenType.Paragraph || t.Token.Type == UsfmTokenType.Chapter).ToArray();
			var paragraphTokensWithParaMarker = paragraphTokens
				.Select((v, i) => new {Token = v.Token, Index = v.Index, ParagraphIndex = i})
				.Where(t => t.Token.Marker == marker).ToArray();
			if (paragraphTokensWithParaMarker.Length <= duplicateIndex)
				return false;
			// Position of the selected paragraph among all paragraph tokens
			var duplicateIndexParagraphPos = paragraphTokensWithParaMarker[duplicateIndex].ParagraphIndex;
			var counter = 0;
			// Ensure that the following tokens are the exact same paragraph as the provided markers
			if (paraMarkers.Any(m =>
			{
				if (duplicateIndexParagraphPos + counter >= paragraphTokens.Length)
					return true;
				return paragraphTokens[duplicateIndexParagraphPos + counter++].Token.Marker != m;
			}
				))
			{
				return false;
			}
			// Start index is the index of the starting paragraph
			var startIndex = paragraphTokens[duplicateIndexParagraphPos].Index;
			firstParagraphIndexMappedToVerseUsfmTokens = MapIndex(verseUsfmTokens, startIndex);
			// The range runs up to the paragraph token after the run, or to the end of the verse
			// when none follows. For example, a run at filtered index 3 followed by a paragraph at
			// 7 removes 4 tokens.
			tokensRemoveCount = (duplicateIndexParagraphPos + paraMarkers.Count()) >= paragraphTokens.Length
				? verseUsfmTokens.Count - firstParagraphIndexMappedToVerseUsfmTokens
				: paragraphTokens[duplicateIndexParagraphPos + paraMarkers.Count()].Index - startIndex;
			return true;
		}

		/// <summary>
		/// Replaces the <paramref name="duplicateIndex"/>-th occurrence of <paramref name="marker"/> in the given
		/// <paramref name="verseUsfmTokens"/> with the <paramref name="usfmToReplace"/> (normally
		/// in a \f (or \x)...\f*; the marker would be "\f" (or "\x".  As with
		/// <see cref="ReplaceParagraph"/>, the output is not USFM-normalized.
		/// </summary>
		public static bool ReplaceNote(ScrText scrText, List<UsfmToken> verseUsfmTokens,
			string marker, string usfmToReplace, uint duplicateIndex = 0, bool markTokensAsTemporary = false)
		{
			int indexToRemove, removeCount;
			if (!ReplaceNoteTokenRange(verseUsfmTokens, marker, duplicateIndex, markTokensAsTemporary,
				out indexToRemove, out removeCount))
			{
				return false;
			}
			StudyBibleUtils.RemoveRange(verseUsfmTokens, indexToRemove, removeCount, markTokensAsTemporary);
			if (string.IsNullOrEmpty(usfmToReplace))
				return true;
			var stylesheet = scrText.DefaultStylesheet;
			var tokensToInsert = UsfmToken.Tokenize(stylesheet, usfmToReplace, true);
			tokensToInsert = markTokensAsTemporary ? tokensToInsert.MarkAsTemporaryTokens() : tokensToInsert;
			verseUsfmTokens.InsertRange(indexToRemove, tokensToInsert);
			return true;
		}

		public static bool ReplaceNoteTokenRange(List<UsfmToken> verseUsfmTokens, string marker, uint duplicateIndex, bool markTokensAsTemporary,
			out int noteMappedIndex, out int count)
		{
			noteMappedIndex = -1;
			count = -1;
			if (marker == null)
				return false;
			var noteTokens = StudyBibleUtils.RemoveAllTemporaryTokens(verseUsfmTokens, markTokensAsTemporary)
				.Select((v, i) => new {Token = v, Index = i})
				.Where(t => t.Token.Type == UsfmTokenType.Note && t.Token.Marker == marker).ToArray();
			if (noteTokens.Length <= duplicateIndex)
				return false;
			var index = noteTokens[(int)duplicateIndex].Index;
			noteMappedIndex = MapIndex(verseUsfmTokens, index);
			var closingMarkerIndex = noteMappedIndex + 1;
			var closingNoteMarker = marker + "*";
			// Scans the full list from the opening note marker to its closing marker. If no
			// closing marker is found the count runs to the end of the list.
			while (closingMarkerIndex < verseUsfmTokens.Count
				&& verseUsfmTokens[closingMarkerIndex].Marker != closingNoteMarker)
			{
				closingMarkerIndex++;
			}
			// +1 includes the closing marker itself.
			count = closingMarkerIndex - noteMappedIndex + 1;
			return true;
		}

		/// <summary>
		/// Result of method call may fail, ArgumentExceptions are thrown in this case!
		/// </summary>
		private static void InsertTokensInTextToken(List<UsfmToken> usfmTokensOriginal, UsfmToken textTokenToInsertInto,
			int characterOffset, IEnumerable<UsfmToken> tokensToInsert, bool isSelectionAttachment = false)
		{
			if (textTokenToInsertInto.Type != UsfmTokenType.Text)
				throw new NotImplementedException("Can only insert into text tokens.");
			var nonTemporaryIndex = usfmTokensOriginal.FindIndex(token => ReferenceEquals(token, textTokenToInsertInto));
			if (nonTemporaryIndex < 0)
				throw new ArgumentException("Text token to be modified could not be found in passed original USFM tokens");
			// A temporary token may wrap the same token. The search moves on to the next match in
			// the full list so the real one is edited.
			while (usfmTokensOriginal[nonTemporaryIndex] is TemporaryUsfmToken)
			{
				nonTemporaryIndex = usfmTokensOriginal.IndexOf(textTokenToInsertInto, nonTemporaryIndex + 1);
			}
			// At the token's end the insert follows the token without splitting it, so no empty
			// text token is left behind.
			if (characterOffset == textTokenToInsertInto.Text.Length)
			{
				usfmTokensOriginal.AddRange(nonTemporaryIndex + 1, tokensToInsert);
				return;
			}
			if (characterOffset == 0)
			{
				if (isSelectionAttachment)
				{
					var first = tokensToInsert.First();
					// For these markers a start-of-token attachment moves back in front of any
					// temporary tokens directly before the text.
					if (first.Marker == "ef" || first.Marker == "ex" || first.Marker == "efe")
					{
						// Move backwards on the list, skipping any temporary tokens
						while (nonTemporaryIndex > 0 && usfmTokensOriginal[nonTemporaryIndex - 1] is TemporaryUsfmToken)
						{
							nonTemporaryIndex--;
						}
					}
				}
				usfmTokensOriginal.AddRange(nonTemporaryIndex, tokensToInsert);
				return;
			}
			// Otherwise the token is split into two new text tokens, and the insert goes between
			// them.
			var splitText1 = new UsfmToken(UsfmTokenType.Text, null, textTokenToInsertInto.Text.Substring(0, characterOffset), null, null);
			var splitText2 = new UsfmToken(UsfmTokenType.Text, null, textTokenToInsertInto.Text.Substring(characterOffset), null, null);
			usfmTokensOriginal.RemoveAt(nonTemporaryIndex);
			usfmTokensOriginal.Insert(nonTemporaryIndex, splitText1);
			usfmTokensOriginal.Insert(nonTemporaryIndex + 1, splitText2);
			usfmTokensOriginal.AddRange(nonTemporaryIndex + 1, tokensToInsert);
		}
	}
}
