using System.Collections.Generic;
using System.Linq;
using Paratext.Data.StudyBible;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// Where a <see cref="UsfmParser"/> stands after its last token: the verse and the offset of
	/// the token in the verse's USFM, the elements open (paragraph, character styles, notes...)
	/// and what the text there is (verse text, publishable, in a note or a figure...).
	/// </summary>
	public class UsfmParserState
	{
		/// <summary>
		/// A state at the start of a text, for a book's stylesheet; the verse is set by the \id,
		/// \c and \v markers.
		/// </summary>
		public UsfmParserState(ScrText scrText, ScrStylesheet scrStylesheet) : this(scrText, scrStylesheet, new VerseRef())
		{
		}

		/// <summary>
		/// A state at the start of the given verse.
		/// </summary>
		public UsfmParserState(ScrText scrText, ScrStylesheet scrStylesheet, VerseRef verseRef)
		{
			ScrText = scrText;
			ScrStylesheet = scrStylesheet;
			VerseRef = verseRef.IsDefault ? verseRef : verseRef.Clone();
			Stack = new List<UsfmParserElement>();
		}

		/// <summary>
		/// A copy of another state (its stack is copied, not shared).
		/// </summary>
		internal UsfmParserState(UsfmParserState other)
		{
			ScrText = other.ScrText;
			ScrStylesheet = other.ScrStylesheet;
			CopyFrom(other);
		}

		internal void CopyFrom(UsfmParserState other)
		{
			VerseRef = other.VerseRef;
			VerseOffset = other.VerseOffset;
			NextVerseOffset = other.NextVerseOffset;
			ParaStart = other.ParaStart;
			CellStart = other.CellStart;
			Stack = new List<UsfmParserElement>(other.Stack);
		}

		internal ScrText ScrText { get; }

		/// <summary>The stylesheet the text is parsed with.</summary>
		public ScrStylesheet ScrStylesheet { get; }

		/// <summary>The verse the last token is in (verse 0 before the first verse of a chapter).</summary>
		public VerseRef VerseRef { get; internal set; }

		/// <summary>The offset of the last token in the USFM of its verse (the verse or chapter
		/// marker is at 0).</summary>
		public int VerseOffset { get; internal set; }

		internal int NextVerseOffset { get; set; }

		/// <summary>The elements open, outermost first.</summary>
		public List<UsfmParserElement> Stack { get; private set; }

		/// <summary>True when the last token started a paragraph.</summary>
		public bool ParaStart { get; internal set; }

		/// <summary>True when the last token started a table cell.</summary>
		public bool CellStart { get; internal set; }

		/// <summary>The tag of the innermost paragraph (or book line or table row), or null.</summary>
		public ScrTag ParaTag
		{
			get
			{
				UsfmParserElement element = Stack.LastOrDefault(e => e.Type == UsfmElementTypes.Para ||
					e.Type == UsfmElementTypes.Book || e.Type == UsfmElementTypes.Row);
				return element?.Tag;
			}
		}

		/// <summary>The tag of the innermost character style inside the innermost note or
		/// paragraph, or null.</summary>
		public ScrTag CharTag
		{
			get
			{
				for (int i = Stack.Count - 1; i >= 0; i--)
				{
					if (Stack[i].Type == UsfmElementTypes.Char)
						return Stack[i].Tag;
					if (Stack[i].Type != UsfmElementTypes.Cell)
						return null;
				}
				return null;
			}
		}

		/// <summary>The tag of the innermost note, or null.</summary>
		public ScrTag NoteTag => Stack.LastOrDefault(e => e.Type == UsfmElementTypes.Note)?.Tag;

		/// <summary>True inside a figure (\fig).</summary>
		public bool IsFigure => CharTag?.Marker == "fig";

		/// <summary>True inside a sidebar.</summary>
		public bool InSideBar => Stack.Any(e => e.Type == UsfmElementTypes.Sidebar);

		/// <summary>True inside a sidebar or an extended (study Bible) note.</summary>
		public bool InStudyBibleContent
		{
			get
			{
				ScrTag noteTag = NoteTag;
				return InSideBar || (noteTag != null && StudyBibleUtils.IsExtendedFootnoteMarker(noteTag.Marker));
			}
		}

		/// <summary>True inside a character style whose text is not verse text (e.g. a figure).</summary>
		public bool IsSpecialText
		{
			get
			{
				for (int i = Stack.Count - 1; i >= 0 && Stack[i].Type == UsfmElementTypes.Char; i--)
				{
					if (Stack[i].Tag.TextType != ScrTextType.scVerseText)
						return true;
				}
				return false;
			}
		}

		/// <summary>True in the text of the verses: in a verse text paragraph (or after a verse
		/// marker outside any paragraph), not in a note or a sidebar.</summary>
		public bool IsVerseText
		{
			get
			{
				if (NoteTag != null || InSideBar)
					return false;
				ScrTag paraTag = ParaTag;
				if (paraTag == null)
					return !VerseRef.IsDefault && VerseRef.VerseNum > 0;
				return paraTag.TextType == ScrTextType.scVerseText;
			}
		}

		/// <summary>True when no open element is marked nonpublishable in the stylesheet.</summary>
		public bool IsPublishable => !Stack.Any(e => e.Tag.HasProperty("nonpublishable"));

		/// <summary>True when the text is publishable and no open element is marked nonvernacular.</summary>
		public bool IsPublishableVernacular => IsPublishable && !Stack.Any(e => e.Tag.HasProperty("nonvernacular"));

		/// <summary>
		/// The verse and the open elements.
		/// </summary>
		public override string ToString()
		{
			return VerseRef + " " + string.Join("/", Stack.Select(e => e.Marker));
		}
	}
}
