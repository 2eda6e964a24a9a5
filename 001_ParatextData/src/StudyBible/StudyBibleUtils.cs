using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// Helpers for the markers of study Bible content.
	/// </summary>
	public static class StudyBibleUtils
	{
		private static readonly char[] noHyphens = new char[0];

		/// <summary>
		/// True for the extended note markers of study Bibles: \ef (extended footnote), \efe
		/// (extended endnote) and \ex (extended cross reference).
		/// </summary>
		public static bool IsExtendedFootnoteMarker(string marker)
		{
			return marker == "ef" || marker == "efe" || marker == "ex";
		}

		/// <summary>
		/// Compares the words of a context with the words of a verse when an addition's place is
		/// looked for; null compares the words without their punctuation, exactly.
		/// </summary>
		public static BaseWordComparer DefaultWordComparer { get; set; }

		/// <summary>
		/// The tokens without footnotes, cross references, endnotes, extended notes and sidebars
		/// (each from its marker to its end marker).
		/// </summary>
		public static IEnumerable<UsfmToken> RemoveAllSBAndFootNoteTokens(IEnumerable<UsfmToken> tokens)
		{
			string endMarker = null;
			foreach (UsfmToken token in tokens)
			{
				if (endMarker != null)
				{
					if (token.Marker == endMarker)
						endMarker = null;
					continue;
				}
				if (token.Type != UsfmTokenType.End && (token.IsFootNoteMarker() || token.IsStudyBibleMarker()))
				{
					endMarker = token.EndMarker ?? (token.Marker == "esb" ? "esbe" : token.Marker + "*");
					continue;
				}
				yield return token;
			}
		}

		/// <summary>
		/// The tokens without those added for display only (<see cref="TemporaryUsfmToken"/>),
		/// unless <paramref name="keepTemporaryTokens"/>.
		/// </summary>
		public static IEnumerable<UsfmToken> RemoveAllTemporaryTokens(List<UsfmToken> tokens, bool keepTemporaryTokens)
		{
			return keepTemporaryTokens ? tokens : tokens.Where(token => !(token is TemporaryUsfmToken));
		}

		/// <summary>
		/// Removes <paramref name="count"/> tokens at <paramref name="index"/> (as far as the list
		/// goes) or, when <paramref name="markTokensAsTemporary"/>, leaves them marked as deleted.
		/// </summary>
		public static void RemoveRange(List<UsfmToken> tokens, int index, int count, bool markTokensAsTemporary)
		{
			count = Math.Min(count, tokens.Count - index);
			List<UsfmToken> removed = tokens.GetRange(index, count);
			tokens.RemoveRange(index, count);
			if (markTokensAsTemporary)
				tokens.InsertRange(index, removed.MarkAsNeedingRemovingTokens());
		}

		/// <summary>
		/// Puts an empty text token after each marker not followed by text, so that every place
		/// between markers is in a text token.
		/// </summary>
		public static void AddEmptyTextTokensWhereNeeded(List<UsfmToken> tokens)
		{
			for (int i = tokens.Count - 1; i >= 0; i--)
			{
				if (tokens[i].Type != UsfmTokenType.Text &&
					(i + 1 == tokens.Count || tokens[i + 1].Type != UsfmTokenType.Text))
				{
					tokens.Insert(i + 1, new UsfmToken(UsfmTokenType.Text, null, "", null));
				}
			}
		}

		/// <summary>
		/// Finds occurrence <paramref name="duplicateIndex"/> (from 0) of the words of
		/// <paramref name="context"/> in the text tokens (words compared by
		/// <see cref="DefaultWordComparer"/>) and gives the text token where they start (or, when
		/// not <paramref name="start"/>, end), with the offset in it
		/// (<paramref name="characterOffset"/>) and its index in <paramref name="tokens"/>
		/// (<paramref name="verseOffset"/>); null (and -1) when not found.
		/// </summary>
		public static UsfmToken GetTextUsfmToken(CharacterCategorizer characterCategorizer, UsfmToken[] tokens,
			string context, uint duplicateIndex, bool start, out int characterOffset, out int verseOffset)
		{
			characterOffset = -1;
			verseOffset = -1;
			var tokenStarts = new int[tokens.Length];
			var text = new StringBuilder();
			for (int i = 0; i < tokens.Length; i++)
			{
				tokenStarts[i] = text.Length;
				text.Append(tokens[i].Type == UsfmTokenType.Text ? tokens[i].Text ?? "" : " ");
			}
			List<WordToken> verseWords = new VerseTextTokenizer(characterCategorizer, text.ToString(), noHyphens).GetWords().ToList();
			List<WordToken> contextWords = new VerseTextTokenizer(characterCategorizer, context ?? "", noHyphens).GetWords().ToList();
			if (contextWords.Count == 0)
				return null;

			uint found = 0;
			for (int i = 0; i + contextWords.Count <= verseWords.Count; i++)
			{
				if (!contextWords.Select((word, j) => WordsMatch(verseWords[i + j], word)).All(match => match) ||
					found++ < duplicateIndex)
				{
					continue;
				}
				WordToken last = verseWords[i + contextWords.Count - 1];
				int position = start ? verseWords[i].Offset : last.Offset + last.RawText.Length;
				for (int t = 0; t < tokens.Length; t++)
				{
					int end = tokenStarts[t] + (tokens[t].Text ?? "").Length;
					if (tokens[t].Type == UsfmTokenType.Text &&
						(start ? tokenStarts[t] <= position && position < end : tokenStarts[t] < position && position <= end))
					{
						characterOffset = position - tokenStarts[t];
						verseOffset = t;
						return tokens[t];
					}
				}
				return null;
			}
			return null;
		}

		private static bool WordsMatch(WordToken verseWord, WordToken contextWord)
		{
			return DefaultWordComparer?.Compare(verseWord.RawText, contextWord.RawText) ?? verseWord.Word == contextWord.Word;
		}

		/// <summary>
		/// The text token that holds offset <paramref name="position"/> of the tokens' USFM (as
		/// <see cref="UsfmToken.ToUsfm(List{UsfmToken})"/> writes it), with the offset in it; null
		/// when the offset is in no text token.
		/// </summary>
		public static UsfmToken GetTextTokenAtPosition(List<UsfmToken> tokens, int position, out int splitPosition)
		{
			int offset = 0;
			foreach (UsfmToken token in tokens)
			{
				int length = token.ToUsfm(false, true).Length;
				if (token.Type == UsfmTokenType.Text && offset <= position && position <= offset + length)
				{
					splitPosition = position - offset;
					return token;
				}
				offset += length;
			}
			splitPosition = -1;
			return null;
		}

		/// <summary>
		/// The offset of <paramref name="token"/> in the tokens' USFM (as
		/// <see cref="UsfmToken.ToUsfm(List{UsfmToken})"/> writes it).
		/// </summary>
		public static int VerseOffsetOfToken(List<UsfmToken> tokens, UsfmToken token)
		{
			int index = tokens.FindIndex(t => ReferenceEquals(t, token));
			return tokens.Take(index < 0 ? tokens.IndexOf(token) : index).Sum(t => t.ToUsfm(false, true).Length);
		}

		/// <summary>
		/// The words of the text, each with the punctuation attached to it.
		/// </summary>
		public static string[] SplitTextIntoWords(CharacterCategorizer characterCategorizer, string text)
		{
			return new VerseTextTokenizer(characterCategorizer, text ?? "", noHyphens).GetWords().Select(word => word.RawText).ToArray();
		}

		/// <summary>
		/// The markers (without backslashes) of a run of paragraph markers written with spaces
		/// between them ("p q1" or "\p \q1"); <paramref name="marker"/> becomes the first of them
		/// (null when there is none).
		/// </summary>
		public static IEnumerable<string> GetMarkers(ref string marker)
		{
			List<string> markers = (marker ?? "").Split(new[] { ' ', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			marker = markers.FirstOrDefault();
			return markers;
		}

		/// <summary>
		/// True for a paragraph marker that an added paragraph may be put before (not a sidebar).
		/// </summary>
		public static bool IsValidForAddParagraph(UsfmToken token)
		{
			return token.Type == UsfmTokenType.Paragraph && !token.IsStudyBibleMarker();
		}

		/// <summary>
		/// Reports (in the trace) an addition that could not be applied, with the verse it was to
		/// go in and the other additions of that chapter.
		/// </summary>
		public static void ReportStudyBibleException(ScrText scrText, bool singleChapter, VerseRef vref,
			List<UsfmModify> chapterAdditions, UsfmModify modify, string error, VerseTokens verseTokens)
		{
			Trace.TraceError($"Study Bible addition not applied in {scrText.Name} {vref} " +
				$"({(singleChapter ? "chapter" : "book")} text): {error}\n" +
				$"Guid: {modify.Guid}, Type: {modify.Type}, Content: {modify.UsfmContent}\n" +
				$"Verse: {verseTokens?.Usfm}\nAdditions in chapter: {chapterAdditions.Count}");
		}

		/// <summary>
		/// Each addition that hides or replaces paragraphs, with the others (at least one) that
		/// hide or replace a paragraph of it in the same verse: the same run of paragraphs
		/// (first marker and occurrence), or a run whose first marker is among the later markers
		/// of the other ("p q1" overlaps "q1"). Each overlap is reported for both additions.
		/// </summary>
		public static IEnumerable<Tuple<UsfmModify, IEnumerable<UsfmModify>>> GetOverlappingParagraphAttachments(
			IEnumerable<UsfmModify> modifications)
		{
			List<UsfmModify> paragraphChanges = modifications.Where(modify =>
				modify.Type == ModificationType.HideParagraph || modify.Type == ModificationType.ReplaceParagraph).ToList();
			foreach (UsfmModify modify in paragraphChanges)
			{
				List<UsfmModify> overlapping = paragraphChanges.Where(other =>
					!ReferenceEquals(other, modify) && ParagraphsOverlap(modify.Attachment, other.Attachment)).ToList();
				if (overlapping.Count > 0)
					yield return Tuple.Create(modify, (IEnumerable<UsfmModify>)overlapping);
			}
		}

		private static bool ParagraphsOverlap(UsfmAttachment first, UsfmAttachment second)
		{
			if (first.Reference != second.Reference)
				return false;
			string firstMarker = first.UsfmMarker;
			List<string> firstMarkers = GetMarkers(ref firstMarker).ToList();
			string secondMarker = second.UsfmMarker;
			List<string> secondMarkers = GetMarkers(ref secondMarker).ToList();
			if (firstMarker == secondMarker)
				return first.DuplicatesIndexs == second.DuplicatesIndexs;
			return firstMarkers.Skip(1).Contains(secondMarker) || secondMarkers.Skip(1).Contains(firstMarker);
		}
	}
}
