using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SIL.Scripture;

namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// Called when an addition cannot be applied. Setting <paramref name="handled"/> lets
	/// <see cref="UsfmModifier.Apply"/> go on without the addition; otherwise Apply throws.
	/// </summary>
	public delegate void UsfmModifyFailureHandler(UsfmModify modify, VerseTokens verseTokens, string errorString,
		ref bool handled, ref bool success);

	/// <summary>
	/// Applies a study-bible additions project's additions (<see cref="UsfmModify"/>) to the USFM
	/// of a book (or chapter) of its base text. The kinds of addition applied are chosen by the
	/// flags.
	/// </summary>
	public class UsfmModifier
	{
		private const string addBegin = "\\_ADDBEG_ ";
		private const string addEnd = "\\_ADDEND_ ";
		private static readonly Regex verseNumbers = new Regex(@"^(\d+)\D*?(?:-(\d+))?");
		private readonly ScrText scrText;
		private readonly List<UsfmModify> additions;

		/// <summary>
		/// A modifier of text by the <paramref name="additions"/> of study-bible additions project
		/// <paramref name="scrText"/>.
		/// </summary>
		public UsfmModifier(ScrText scrText, IEnumerable<UsfmModify> additions)
		{
			this.scrText = scrText;
			this.additions = additions.ToList();
		}

		/// <summary>Also applies additions whose place was lost (at the end of their verse).</summary>
		public bool ApplyDisconnectedItems { get; set; }
		/// <summary>Applies additions of USFM (notes).</summary>
		public bool AddUsfm { get; set; }
		/// <summary>Applies added sidebars.</summary>
		public bool AddSidebar { get; set; }
		/// <summary>Applies added paragraphs.</summary>
		public bool AddParagraph { get; set; }
		/// <summary>Hides the paragraphs additions hide.</summary>
		public bool HideParagraph { get; set; }
		/// <summary>Replaces the paragraphs additions replace.</summary>
		public bool ReplaceParagraph { get; set; }
		/// <summary>Hides the notes additions hide.</summary>
		public bool HideNote { get; set; }
		/// <summary>Replaces the notes additions replace.</summary>
		public bool ReplaceNote { get; set; }
		/// <summary>Encloses added and replacing paragraphs in \_ADDBEG_ ... \_ADDEND_.</summary>
		public bool MarkAddedReplacedParagraphs { get; set; }
		/// <summary>Encloses replacing notes in \_ADDBEG_ ... \_ADDEND_.</summary>
		public bool MarkReplacedNotes { get; set; }

		/// <summary>Raised for each addition that cannot be applied.</summary>
		public event UsfmModifyFailureHandler Failure;

		/// <summary>
		/// The additions that <see cref="Apply"/> applies in a chapter.
		/// </summary>
		public IEnumerable<UsfmModify> GetFilteredAdditions(int bookNum, int chapterNum)
		{
			return GetFilteredAdditions(bookNum).Where(a => a.Attachment.GetVerseRef(scrText).ChapterNum == chapterNum);
		}

		private IEnumerable<UsfmModify> GetFilteredAdditions(int bookNum)
		{
			return additions.Where(a => !a.Deleted && (ApplyDisconnectedItems || !a.Attachment.Disconnected) &&
				IsApplied(a.Type) && a.Attachment.GetVerseRef(scrText).BookNum == bookNum);
		}

		private bool IsApplied(ModificationType type)
		{
			switch (type)
			{
				case ModificationType.AddUsfm: return AddUsfm;
				case ModificationType.AddSidebar: return AddSidebar;
				case ModificationType.AddParagraph: return AddParagraph;
				case ModificationType.HideParagraph: return HideParagraph;
				case ModificationType.ReplaceParagraph: return ReplaceParagraph;
				case ModificationType.HideNote: return HideNote;
				default: return ReplaceNote;
			}
		}

		/// <summary>
		/// The USFM of book <paramref name="bookNum"/> (or of one of its chapters) with the
		/// additions of its verses applied (hidden and replaced paragraphs and notes first), in
		/// normalized form. Throws InvalidOperationException when an addition fails and no handler
		/// of <see cref="Failure"/> handles it.
		/// </summary>
		public string Apply(string usfm, int bookNum, bool singleChapter)
		{
			ScrStylesheet stylesheet = scrText.ScrStylesheet(bookNum);
			List<UsfmToken> bookTokens = UsfmToken.Tokenize(stylesheet, usfm, false);
			foreach (UsfmModify modify in GetFilteredAdditions(bookNum).OrderBy(a => a.Type < ModificationType.HideParagraph).ToList())
				Apply(bookTokens, modify);
			return UsfmToken.NormalizeUsfm(stylesheet, UsfmToken.ToUsfm(bookTokens), false, scrText);
		}

		/// <summary>Applies one addition.</summary>
		private void Apply(List<UsfmToken> bookTokens, UsfmModify modify)
		{
			VerseRef vref = modify.Attachment.GetVerseRef(scrText);
			if (!FindVerse(bookTokens, vref, out int start, out int count, out bool chapterFound))
			{
				if (chapterFound)
					Failed(modify, new VerseTokens(vref), $"Verse {vref} not found");
				return;
			}

			List<UsfmToken> verse = bookTokens.GetRange(start, count);
			bool writeBack = true;
			bool applied;
			try
			{
				applied = Apply(bookTokens, verse, vref, modify, ref writeBack);
			}
			catch (Exception e) when (e is ArgumentException || e is InvalidOperationException ||
				e is NotImplementedException)
			{
				Failed(modify, new VerseTokens(vref, verse), e.Message);
				return;
			}
			if (!applied)
			{
				Failed(modify, new VerseTokens(vref, verse),
					$"Could not apply {modify.Type} at {modify.Attachment.Type} in {vref}");
			}
			else if (writeBack)
			{
				bookTokens.RemoveRange(start, count);
				bookTokens.InsertRange(start, verse);
			}
		}

		private bool Apply(List<UsfmToken> bookTokens, List<UsfmToken> verse, VerseRef vref, UsfmModify modify,
			ref bool writeBack)
		{
			UsfmAttachment attachment = modify.Attachment;
			uint duplicate = attachment.DuplicatesIndexs;
			string usfm = modify.UsfmContent;
			switch (modify.Type)
			{
				case ModificationType.HideParagraph:
					return UsfmVerseModifier.ReplaceParagraph(scrText, verse, attachment.UsfmMarker, null, duplicate);
				case ModificationType.ReplaceParagraph:
					return UsfmVerseModifier.ReplaceParagraph(scrText, verse, attachment.UsfmMarker,
						MarkAddedReplacedParagraphs ? addBegin + usfm + addEnd : usfm, duplicate);
				case ModificationType.HideNote:
					return UsfmVerseModifier.ReplaceNote(scrText, verse, attachment.UsfmMarker, null, duplicate);
				case ModificationType.ReplaceNote:
					return UsfmVerseModifier.ReplaceNote(scrText, verse, attachment.UsfmMarker,
						MarkReplacedNotes ? addBegin + usfm + addEnd : usfm, duplicate);
			}

			if (modify.Type == ModificationType.AddParagraph && MarkAddedReplacedParagraphs)
				usfm = addBegin + usfm + addEnd;
			if (attachment.Disconnected || attachment.Type == AttachmentType.VerseEnd)
				return UsfmVerseModifier.InsertAtEnd(scrText, verse, usfm);
			if (attachment.Type == AttachmentType.Word && modify.Type == ModificationType.AddSidebar)
			{
				// The sidebar goes before the paragraph of the word; this keeps the book's tokens
				// up to date itself.
				writeBack = false;
				return UsfmVerseModifier.InsertBeforePreviousParaMarker(scrText, verse, bookTokens, vref,
					string.IsNullOrEmpty(attachment.ContextAfter) ? attachment.ContextBefore : attachment.ContextAfter,
					usfm, duplicate);
			}
			if (attachment.Type == AttachmentType.Word)
			{
				return UsfmVerseModifier.Insert(scrText, verse, attachment.ContextBefore, attachment.ContextAfter, usfm,
					duplicate);
			}
			if (attachment.Type == AttachmentType.Selection)
			{
				return UsfmVerseModifier.InsertAtSelection(scrText, verse, attachment.StartPosition,
					attachment.ContextBefore, attachment.SelectedText, attachment.ContextAfter, null, usfm);
			}
			if (attachment.Type == AttachmentType.Paragraph)
				return UsfmVerseModifier.InsertBeforeParaMarker(scrText, verse, attachment.UsfmMarker, usfm, duplicate);
			if (attachment.Type != AttachmentType.VerseStart)
				return false;
			// Notes go after the verse number, paragraphs and sidebars before it.
			int index = modify.Type == ModificationType.AddUsfm && verse.Count > 0 && verse[0].Type == UsfmTokenType.Verse ? 1 : 0;
			verse.InsertRange(index, UsfmToken.Tokenize(scrText.DefaultStylesheet, usfm, false));
			return true;
		}

		/// <summary>
		/// Raises <see cref="Failure"/>; throws when no handler handled it.
		/// </summary>
		private void Failed(UsfmModify modify, VerseTokens verseTokens, string error)
		{
			bool handled = false;
			bool success = false;
			Failure?.Invoke(modify, verseTokens, error, ref handled, ref success);
			if (!handled)
				throw new InvalidOperationException(error);
		}

		/// <summary>
		/// The range of the tokens of a verse (from its \v, or its \c for verse 0, to the next \v
		/// or \c) in the book's tokens; false when the verse is not there, telling whether its
		/// chapter is.
		/// </summary>
		private static bool FindVerse(List<UsfmToken> bookTokens, VerseRef vref, out int start, out int count,
			out bool chapterFound)
		{
			start = -1;
			count = 0;
			chapterFound = false;
			int chapter = 1;
			for (int i = 0; i < bookTokens.Count; i++)
			{
				UsfmToken token = bookTokens[i];
				if (token.Type == UsfmTokenType.Chapter || token.Type == UsfmTokenType.Verse)
				{
					if (start >= 0)
						break;
					if (token.Type == UsfmTokenType.Chapter)
					{
						int.TryParse(token.Data, out chapter);
						chapterFound |= chapter == vref.ChapterNum;
						if (chapter == vref.ChapterNum && vref.VerseNum == 0)
							start = i;
					}
					else if (chapter == vref.ChapterNum && ContainsVerse(token.Data, vref.VerseNum))
						start = i;
				}
				if (start >= 0)
					count++;
			}
			return start >= 0;
		}

		private static bool ContainsVerse(string verseData, int verseNum)
		{
			Match match = verseNumbers.Match(verseData ?? "");
			if (!match.Success)
				return false;
			int first = int.Parse(match.Groups[1].Value);
			int last = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) : first;
			return first <= verseNum && verseNum <= last;
		}
	}
}
