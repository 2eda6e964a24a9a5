/*
 * Wraps one USFM verse and a selection in it, deriving a cached chain on first use: tokens, tokens
 * without footnote and study-bible content, their joined text, and its words. Each cached value is
 * computed once and never cleared, so reading SelectionOffsetToTextWords before
 * AdjustSelectionToBaseParagraphs leaves that offset stale. AdjustSelectionToBaseParagraphs moves
 * a selection taken from another form of the verse onto UsfmVerse by diffing the two verses
 * paragraph by paragraph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{
	public class StudyBibleWordSelection
	{
		public CharacterCategorizer Categorizer { get; private set; }

		public string UsfmVerse { get; private set; }

		public ScriptureSelection Selection { get; set; }

		public ScrStylesheet Stylesheet { get; private set; }

		public StudyBibleWordSelection(CharacterCategorizer characterCategorizer, ScrStylesheet scrStylesheet,
			string usfmVerse, ScriptureSelection selection)
		{
			Categorizer = characterCategorizer;
			Stylesheet = scrStylesheet;
			UsfmVerse = usfmVerse;
			Selection = selection;
		}

		private List<UsfmToken> _usfmVerseTokensWithoutNotes;
		public List<UsfmToken> UsfmVerseTokensWithoutNotes
		{
			get { return _usfmVerseTokensWithoutNotes ?? (_usfmVerseTokensWithoutNotes =
				StudyBibleUtils.RemoveAllSBAndFootNoteTokens(UsfmVerseTokens).ToList()); }
		}

		private List<UsfmToken> _usfmVerseTokens;
		public List<UsfmToken> UsfmVerseTokens
		{
			get { return _usfmVerseTokens ?? (_usfmVerseTokens = UsfmToken.Tokenize(Stylesheet, UsfmVerse, false)); }
		}

		private string _verseWordsText;
		public string VerseWordsText
		{
			get { return _verseWordsText ?? (_verseWordsText =
				UsfmToken.JoinTextReplacingNonTextTokensWithSpaces(UsfmVerseTokensWithoutNotes)); }
		}

		private string[] _verseWords;
		public string[] VerseWords
		{
			get { return _verseWords ?? (_verseWords =
				StudyBibleUtils.SplitTextIntoWords(Categorizer, VerseWordsText)); }
		}

		private int? _selectionOffsetToTextWords;

		public int SelectionOffsetToTextWords
		{
			// Converted from Selection.StartPosition on the first read only; later changes to the
			// selection are not reflected.
			get { return (int)(_selectionOffsetToTextWords ?? (_selectionOffsetToTextWords =
				UsfmOffsetToWordOffset(Selection.StartPosition, UsfmVerseTokens))); }
		}

		public void AdjustSelectionToBaseParagraphs(ref int revisedStartPosition)
		{
			const StringComparison cmp = StringComparison.Ordinal;

			// trivial case: context + selected words is entire verse
			if (UsfmVerse.Length == Selection.ContextBefore.Length + Selection.SelectedText.Length +
				Selection.ContextAfter.Length && UsfmVerse.StartsWith(Selection.ContextBefore, cmp) &&
				UsfmVerse.EndsWith(Selection.ContextAfter, cmp))
			{
				// We don't need to use diff at all
				return;
			}

			var selectionVerse = Selection.ContextBefore + Selection.SelectedText + Selection.ContextAfter;

			var selectVTokens = StudyBibleUtils.RemoveAllSBAndFootNoteTokens(
				UsfmToken.Tokenize(Stylesheet, selectionVerse, false)).ToList();

			var selectVParas = ConvertToParas(selectVTokens);

			var verseParas = ConvertToParas(UsfmVerseTokensWithoutNotes);

			// A is the selection's verse and B the current verse; each item gives paragraph start
			// positions and counts deleted from A and inserted from B.
			var diff = DiffEngine.Diff(selectVParas, verseParas);

			if (diff.Count == 0)
				return;

			// Only the text before revisedStartPosition is split into paragraphs; the new context
			// is built from these, patched by the diff.
			var contBTokens = StudyBibleUtils.RemoveAllSBAndFootNoteTokens(
				UsfmToken.Tokenize(Stylesheet,
				selectionVerse.Substring(0, revisedStartPosition), false)).ToList();

			var contBParas = ConvertToParas(contBTokens);

			// contB was smaller than the differences - skip
			if (contBParas.Count < diff[0].StartA)
				return;

			var sb = new System.Text.StringBuilder(UsfmVerse.Length);
			int iContBPara = 0;

			// Example: contB paragraphs [P0, P1] and an item with StartA 1, deletedA 1, StartB 1,
			// insertedB 2 give P0 then verse paragraphs 1 and 2; iContBPara then equals the count,
			// so the loop stops.
			foreach (var item in diff)
			{
				while (iContBPara < item.StartA && iContBPara < contBParas.Count)
					sb.Append(contBParas[iContBPara++]);

				iContBPara += item.deletedA;

				if (iContBPara > contBParas.Count)
					break;

				for (int iPara = 0; iPara < item.insertedB; iPara++)
					sb.Append(verseParas[item.StartB + iPara]);

				if (iContBPara == contBParas.Count)
					break;
			}

			while (iContBPara < contBParas.Count)
				sb.Append(contBParas[iContBPara++]);

			// This leaves a zero-length selection at the end of the rebuilt context, with
			// ContextAfter taken from UsfmVerse past that point.
			Selection.ContextBefore = sb.ToString();
			Selection.StartPosition = sb.Length;
			Selection.SelectedText = "";

			Selection.ContextAfter = UsfmVerse.Substring(sb.Length);

			revisedStartPosition = Selection.StartPosition;
		}

		private static int UsfmOffsetToWordOffset(int usfmOffset, List<UsfmToken> usfmVerseTokens)
		{
			// Running totals of plain text, text inside a footnote or study-bible note, and marker
			// USFM; the last two are capped so they never pass usfmOffset.
			int usfmOffsetSoFar = 0;
			int textSoFar = 0;
			int ignoredTextSoFar = 0;
			UsfmToken ignoredTokensStartedWithNoteOrSBMarker = null;

			foreach (var token in usfmVerseTokens)
			{
				if (token.Type == UsfmTokenType.Text)
				{
					if (ignoredTokensStartedWithNoteOrSBMarker == null)
						textSoFar += token.Text.Length; // normal text
					else
						ignoredTextSoFar+= Math.Min(token.Text.Length,
							usfmOffset - textSoFar - ignoredTextSoFar - usfmOffsetSoFar);
				}
				else
				{
					usfmOffsetSoFar += Math.Min(token.ToUsfm(false, true).Length,
						usfmOffset - textSoFar - ignoredTextSoFar - usfmOffsetSoFar);
					// Keeps the first footnote or study-bible marker; its text stays ignored until
					// a token whose marker equals that marker's EndMarker.
					ignoredTokensStartedWithNoteOrSBMarker =ignoredTokensStartedWithNoteOrSBMarker ??
						(token.IsFootNoteMarker() || token.IsStudyBibleMarker() ? token : null);

					if (ignoredTokensStartedWithNoteOrSBMarker != null && ignoredTokensStartedWithNoteOrSBMarker.EndMarker == token.Marker)
						ignoredTokensStartedWithNoteOrSBMarker = null;
				}

				// Stops once the offset is reached; only the part of a marker or note text
				// before the offset has been counted.
				if (textSoFar + ignoredTextSoFar + usfmOffsetSoFar >= usfmOffset)
				{
					break;
				}
			}

			// Example: offset 10, a marker whose USFM is 5 characters, then 16 characters of text:
			// 5 is counted for the marker, the text reaches the offset, and 10 - 5 - 0 = 5.
			return (usfmOffset) - usfmOffsetSoFar - ignoredTextSoFar;
		}

		/// <summary>
		/// Each Paragraph token starts a new entry, tokens before the first one form the first
		/// entry, and no tokens give an empty list.
		/// </summary>
		private List<string> ConvertToParas(List<UsfmToken> tokens)
		{
			var paras = new List<string>();
			var oTokenStr = new System.Text.StringBuilder(200);

			foreach (var token in tokens)
			{
				// A token of type Paragraph means this is the start of a new Paragraph
				if (token.Type == UsfmTokenType.Paragraph && oTokenStr.Length > 0)
				{
					paras.Add(oTokenStr.ToString().TrimEnd());
					oTokenStr.Clear();
				}

				oTokenStr.Append(token.ToUsfm(false, true));
			}

			if (oTokenStr.Length > 0)
				paras.Add(oTokenStr.ToString().TrimEnd());

			return paras;
		}
	}
}
