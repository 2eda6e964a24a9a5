using SIL.Extensions;
using SIL.Scripture;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PtxUtils;

namespace Paratext.Data
{
	/// ----------------------------------------------------------------------------------------
	/// <summary>
	/// This class extracts a selected range of text from a scripture project.
	/// </summary>
	/// ----------------------------------------------------------------------------------------
	public class ScrExtractor
	{
		#region Member variables

		protected readonly ScrText scrText;
		private readonly ScrParser scrParser;
		private readonly ScrStylesheet stylesheet;
		private string paragraphMarker;
		private bool firstParagraphMarkerEmitted;

		#endregion

		#region Constructor and instance properties

		/// ------------------------------------------------------------------------------------
		/// <summary>
		///Constructor for the ScrExtractor object.
		/// </summary>
		/// <param name="scrText">The ScrText object being used</param>
		/// ------------------------------------------------------------------------------------
		public ScrExtractor(ScrText scrText)
		{
			this.scrText = scrText;
			scrParser = scrText.Parser;
			stylesheet = scrText.DefaultStylesheet;
		}

		/// <summary>Set this true to include verse numbers in extracted text</summary>
		public bool IncludeVerseNumbers
		{
			private get;
			set;
		}

		/// <summary>
		/// Set this true to include notes (i.e. both footnotes and cross references)
		/// in extracted text.
		/// </summary>
		public bool IncludeNotes
		{
			set
			{
				IncludeFootnotes = value;
				IncludeCrossreferences = value;
			}
		}

		///  <summary>Set this true to exclude paragraph markers from extracted text</summary>
		public bool ExcludeParagraphMarkers
		{
			private get;
			set;
		}

		/// <summary>Set this true to include footnotes in extracted text</summary>
		public bool IncludeFootnotes
		{
			private get;
			set;
		}

		/// <summary>Set this true to include cross references in extracted text</summary>
		public bool IncludeCrossreferences
		{
			private get;
			set;
		}

		/// <summary>Set this true to include section headings in extracted text</summary>
		public bool IncludeSectionHeadings
		{
			private get;
			set;
		}

		/// <summary>Set this true to include figures/illustrations in the extracted text</summary>
		public bool IncludeFigures
		{
			private get;
			set;
		}

		#endregion

		#region Public methods

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Extracts the text between two reference numbers. The two numbers are integers in the
		/// format: BBBCCCVVV, where B = book, C = chapter and V = verse.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public virtual string Extract(int startBBBCCCVVV, int endBBBCCCVVV)
		{
			VerseRef first;
			VerseRef last;
			int reference = startBBBCCCVVV;
			try
			{
				first = new VerseRef(reference, scrText.Settings.Versification);
				reference = endBBBCCCVVV;
				last = new VerseRef(reference, scrText.Settings.Versification);
			}
			catch (System.Exception e)
			{
				// Reports whichever reference failed: reference holds the start until the start
				// parses, then the end.
				throw new System.ArgumentException($"Invalid reference: {reference}", e);
			}

			return Extract(first, last);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Extracts the text between two references.
		/// </summary>
		/// <param name="first">The beginning of the range of text to extract.</param>
		/// <param name="last">The last verse in a range of text to extract.</param>
		/// ------------------------------------------------------------------------------------
		public string Extract(VerseRef first, VerseRef last)
		{
			Dictionary<VerseRef, bool> verses;
			return Extract(first, last, out verses, false);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Extracts the text between two references.
		/// </summary>
		/// <param name="first">The beginning of the range of text to extract.</param>
		/// <param name="last">The last verse in a range of text to extract.</param>
		/// <param name="verses">A dictionary with an entry for each verse in the extracted
		/// range of text. The entry will be true if the verse is present in the specified
		/// range of text; otherwise, it will be false.
		/// </param>
		/// ------------------------------------------------------------------------------------
		public string Extract(VerseRef first, VerseRef last, out Dictionary<VerseRef, bool> verses, bool omitFirstParagraphMarkers)
		{
			if (!first.Valid) throw new System.ArgumentException($"Invalid start reference: {first}");
			if (!last.Valid) throw new System.ArgumentException($"Invalid end reference: {last}");
			if (first > last)
			{
				throw new System.ArgumentException($"End reference ({last}) must be later " +
					$"than the Start reference ({first})");
			}

			var output = new StringBuilder();
			verses = new Dictionary<VerseRef, bool>();
			var booksPresent = scrText.Settings.BooksPresentSet;

			// Every verse in the range is first recorded as missing; entries turn true as the text
			// is scanned.
			var verseRef = first.Clone();
			bool firstChapter = true;

			do
			{
				// The chapter verse is special
				if (verseRef.VerseNum != 0 || verseRef.BookNum == first.BookNum)
					verses.Add(verseRef.Clone(), false);
			}
			while (verseRef.NextVerse(booksPresent, true) && verseRef <= last);

			var sb = new StringBuilder();

			// Process all books between the beginning and ending verse refs, inclusive
			int bookNum = first.BookNum;
			var sbSectionHeading = new StringBuilder();
			int sectionHeadingPos = -1;
			int paragraphPos = -1;
			bool gatheringStarted = false;
			for (; bookNum <= last.BookNum; bookNum++)
			{
				// Reset per book so the opening paragraph marker is taken from, and emitted once
				// for, each book.
				paragraphMarker = "";
				firstParagraphMarkerEmitted = false;
				firstChapter = true;
				var tokens = scrParser.GetUsfmTokens(bookNum);
				var state = new ScrParserState(scrText, new VerseRef(bookNum, 1, 0, scrText.Settings.Versification));
				for (int i = 0; i < tokens.Count; i++)
				{
					state.UpdateState(tokens, i, false);

					UsfmToken tok = tokens[i];
					if (tok.Type == UsfmTokenType.Chapter)
						firstChapter = false;
					else if (tok.Type == UsfmTokenType.Paragraph)
						paragraphMarker = tok.Marker;

					// Integer comparison first (of a bridge's last verse), e.g. 001002003 against 001002001,
					// so segments only matter when both refs have one.
					if (!gatheringStarted && state.VerseRef.AllVerses(true).Last().BBBCCCVVV >= first.BBBCCCVVV)
					{
						// VerseRef equality/greater-than-equals won't work if both have a segment (bridge) but
						// only one has a subsegment: see VerseRef.ToString(). So a.0.0 = a.bc.x = gatheringStarted = true.
						// If neither has a segment, or if one doesn't have a segment but the other does, we can use
						// the operator overload; see VerseRef.Equals() for explanation of why.
						if (string.IsNullOrEmpty(state.VerseRef.Segment()) || string.IsNullOrEmpty(first.Segment()))
							gatheringStarted = true;
						else
							gatheringStarted = (state.VerseRef >= first);
					}
					// Before the range, section heading text is buffered so a heading just before
					// the first verse can be included; a verse marker discards it.
					if (!gatheringStarted)
					{
						if (state.ParaTag != null && state.ParaTag.TextType == ScrTextType.scSection)
						{
							if (!ExcludeParagraphMarkers || tok.Type == UsfmTokenType.Text)
								sbSectionHeading.Append(tok.ToUsfm(false, true));
						}
						else if (tok.Type == UsfmTokenType.Verse)
						{
							sbSectionHeading.Length = 0;
						}
						continue;
					}

					if (state.VerseRef > last)
						break;
					// A range ending at chapter 1 verse 0 covers only the introduction, so the
					// first chapter marker ends extraction.
					if (!firstChapter && bookNum == last.BookNum && last.ChapterNum == 1 && last.VerseNum == 0)
						break;

					if (tok.Type == UsfmTokenType.Verse)
					{
						foreach (var verseRef2 in state.VerseRef.AllVerses(false))
							verses[verseRef2] = true;
						if (IncludeSectionHeadings && sbSectionHeading.Length > 0)
						{
							sb.Append(sbSectionHeading);
							sbSectionHeading.Length = 0;
							// Once a buffered heading is emitted, the next paragraph marker must
							// be written too.
							omitFirstParagraphMarkers = false;
						}
						sectionHeadingPos = -1;
					}
					// If extraction range starts on a section heading outside any verse, track it as a verse in verses.
					else if (state.VerseRef.VerseNum == 0 && state.IsPublishable && !state.IsVerseText &&
						bookNum == first.BookNum)
					{
						verses[state.VerseRef.Clone()] = true;
					}

					if (IsWantedMarkerOrAttribute(tok, state, bookNum == first.BookNum))
					{
						// Remembers where trailing paragraph or heading markers begin, so they can
						// be cut if no text follows them.
						if (tok.Type == UsfmTokenType.Paragraph && paragraphPos == -1)
						{
							paragraphPos = sb.Length;
							if (state.ParaTag.TextType == ScrTextType.scSection && sectionHeadingPos == -1)
								sectionHeadingPos = sb.Length;
						}
						AppendMarkerOrAttribute(tok, omitFirstParagraphMarkers, sb);
					}

					if (IsWantedText(tok, state, bookNum == first.BookNum))
					{
						if (state.ParaTag != null && state.ParaTag.TextType == ScrTextType.scSection &&
							sectionHeadingPos == -1)
						{
							sectionHeadingPos = sb.Length;
						}
						AppendText(tok, omitFirstParagraphMarkers, sb);
						// Text after the marker means the paragraph is not extraneous, so the cut
						// point is cleared.
						paragraphPos = -1;
					}
				}

				// Remove verse-extraneous paragraph marker from the end of sb, if any
				if (sectionHeadingPos > -1)
					sb.Length = sectionHeadingPos;
				else if (paragraphPos > -1)
					sb.Length = paragraphPos;

				output.Append(UsfmToken.NormalizeUsfm(scrText, bookNum, sb.ToString()));

				// Books after the first always begin without their leading paragraph marker.
				omitFirstParagraphMarkers = true;
				sb.Clear();
			}

			return output.ToString();
		}

		bool IsWantedMarkerOrAttribute(UsfmToken tok, ScrParserState state, bool allowIntro)
		{
			switch (tok.Type)
			{
			case UsfmTokenType.Book:
				return false; // subsequently we will add a single book marker ourselves
			case UsfmTokenType.Chapter:
				return false; // subsequently we will add a single chapter marker ourselves
			case UsfmTokenType.Character:
			case UsfmTokenType.Attribute:
				if (state.IsFigure)
					return IncludeFigures;
				if (state.NoteTag != null)
					return state.NoteTag.Marker.StartsWith('x') ? IncludeCrossreferences : IncludeFootnotes;
				if (state.ParaTag == null)
					return false; // Must be in a paragraph before it can be a character or attribute?
				return state.ParaTag.TextType == ScrTextType.scVerseText; // Assume character stands on its own
			case UsfmTokenType.End:
				if (tok.Marker == "fig*")
					return IncludeFigures; // Figures use endmarker
				if (IsNoteEndMarker(tok.Marker))
					return tok.Marker.StartsWith('x') ? IncludeCrossreferences : IncludeFootnotes;
				if (state.NoteTag != null) // Don't know what this would be for, but sure
					return state.NoteTag.Marker.StartsWith('x') ? IncludeCrossreferences : IncludeFootnotes;
				return state.IsVerseText; // Assume endmarker closes a character that stands on its own
			case UsfmTokenType.Note:
				return tok.Marker.StartsWith('x') ? IncludeCrossreferences : IncludeFootnotes;
			case UsfmTokenType.Paragraph:
				if (ExcludeParagraphMarkers || state.ParaTag == null)
					return false;
				if (state.ParaTag.TextType == ScrTextType.scSection || state.ParaTag.TextType == ScrTextType.scTitle)
					return IncludeSectionHeadings;
				// Introduction paragraphs (markers starting with i) are kept only in the first
				// book.
				if (allowIntro && tok.Marker.StartsWith('i'))
					return true;
				return state.ParaTag.TextType == ScrTextType.scVerseText;
			case UsfmTokenType.Text:
				return false; // \p & \v were generating extra CR/LFs for Text tokens when state.IsVerseText was true
			case UsfmTokenType.Verse:
				return IncludeVerseNumbers;
			default:
				return false;
			}
		}

		private bool IsNoteEndMarker(string marker)
		{
			if (!marker.EndsWith('*'))
				return false;
			// Strips the trailing '*' so, for example, "f*" is looked up as "f" in the stylesheet.
			ScrTag tag = stylesheet.GetTag(marker.Substring(0, marker.Length - 1));
			return tag?.StyleType == ScrStyleType.scNoteStyle;
		}

		bool IsWantedText(UsfmToken tok, ScrParserState state, bool allowIntro)
		{
			if (tok.Type != UsfmTokenType.Text) return false;
			if (state.IsFigure) return IncludeFigures;
			if (state.NoteTag != null)
				return state.NoteTag.Marker.StartsWith('x') ? IncludeCrossreferences : IncludeFootnotes;
			if (state.ParaTag != null && (state.ParaTag.TextType == ScrTextType.scSection
				|| state.ParaTag.TextType == ScrTextType.scTitle))
				return IncludeSectionHeadings;
			if (allowIntro && state.ParaTag != null && state.ParaTag.Marker.StartsWith('i'))
				return true;
			return state.IsVerseText;
		}

		private void AppendMarkerOrAttribute(UsfmToken tok, bool omitFirstParagraphMarkers,
			StringBuilder result)
		{
			bool emittedFirstParagraphMarker = EmitFirstParagraphMarker(omitFirstParagraphMarkers, result);
			if (tok.Type == UsfmTokenType.Paragraph)
			{
				result.Append("\r\n");
				// When the book's first paragraph marker was just written, the current marker is
				// skipped to avoid writing it twice.
				if (emittedFirstParagraphMarker)
					return;
			}
			else if (tok.Type == UsfmTokenType.Attribute)
			{
				result.Append(tok.ToAttributeString());
				return;
			}
			result.Append(@"\" + tok.Marker);
			if (tok.Type != UsfmTokenType.End)
				result.Append(" ");
			if (tok.HasData)
			{
				result.Append(" ");
				result.Append(tok.Data);
			}
			if (tok.Type == UsfmTokenType.Verse)
				result.Append(" ");
		}

		private bool EmitFirstParagraphMarker(bool omitFirstParagraphMarkers, StringBuilder result)
		{
			// Writes the remembered paragraph marker before the first content of each book so
			// extracted text begins inside a paragraph.
			if (omitFirstParagraphMarkers || firstParagraphMarkerEmitted || paragraphMarker == ""
					|| ExcludeParagraphMarkers)
			{
				return false;
			}
			result.Append(@"\" + paragraphMarker + " ");
			firstParagraphMarkerEmitted = true;
			return true;
		}

		private void AppendText(UsfmToken tok, bool omitFirstParagraphMarkers,
			StringBuilder result)
		{
			EmitFirstParagraphMarker(omitFirstParagraphMarkers, result);
			if (tok.Text != null)
				result.Append(tok.Text);
			if (tok.Data != null)
				result.Append(tok.Data);
		}
		#endregion
	}
}
