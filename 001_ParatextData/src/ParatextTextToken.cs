using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A piece of text of a book with where it stands (verse, offset in the verse's USFM) and
	/// the styles around it (<see cref="ScrParser.GetTextTokens(int, int, bool, bool, bool)"/>).
	/// </summary>
	public sealed class ParatextTextToken
	{
		/// <summary>
		/// Makes a text token.
		/// </summary>
		public ParatextTextToken(string text, VerseRef verseRef, int offset, ScrTag paraTag, ScrTag noteTag,
			ScrTag charTag, TextType textType, bool isParagraphStart, bool isNoteStart, bool isCellStart,
			bool inSidebar, bool isStudyBibleContent)
		{
			Text = text;
			VerseRef = verseRef.Clone();
			Offset = offset;
			ParaTag = paraTag;
			NoteTag = noteTag;
			CharTag = charTag;
			TextType = textType;
			IsParagraphStart = isParagraphStart;
			IsNoteStart = isNoteStart;
			IsCellStart = isCellStart;
			InSidebar = inSidebar;
			IsStudyBibleContent = isStudyBibleContent;
		}

		/// <summary>The text.</summary>
		public string Text { get; }
		/// <summary>The verse the text is in.</summary>
		public VerseRef VerseRef { get; }
		/// <summary>The offset of the text in the USFM of its verse.</summary>
		public int Offset { get; }
		/// <summary>The paragraph style around the text.</summary>
		public ScrTag ParaTag { get; }
		/// <summary>The note around the text, or null.</summary>
		public ScrTag NoteTag { get; }
		/// <summary>The character style around the text, or null.</summary>
		public ScrTag CharTag { get; }
		/// <summary>The kind of text.</summary>
		public TextType TextType { get; }
		/// <summary>True for the first text of a paragraph.</summary>
		public bool IsParagraphStart { get; }
		/// <summary>True for the first text of a note.</summary>
		public bool IsNoteStart { get; }
		/// <summary>True for the first text of a table cell.</summary>
		public bool IsCellStart { get; }
		/// <summary>True for text in a sidebar.</summary>
		public bool InSidebar { get; }
		/// <summary>True for study Bible content.</summary>
		public bool IsStudyBibleContent { get; }
		/// <summary>The token before this one, or null.</summary>
		public ParatextTextToken PrevToken { get; set; }
		/// <summary>The token after this one, or null.</summary>
		public ParatextTextToken NextToken { get; set; }

		/// <summary>
		/// The verse and the text.
		/// </summary>
		public override string ToString()
		{
			return VerseRef + " " + TextType + ": " + Text;
		}
	}
}
