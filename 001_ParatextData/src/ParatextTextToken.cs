using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A piece of text of a book with the verse it stands in and its kind
	/// (<see cref="ScrParser.GetTextTokens(int, int, bool, bool, bool)"/>).
	/// </summary>
	public sealed class ParatextTextToken
	{
		/// <summary>
		/// Makes a text token (the parser passes where the text stands and the styles around it;
		/// only the verse and the kind of text are kept).
		/// </summary>
		public ParatextTextToken(string text, VerseRef verseRef, int offset, ScrTag paraTag, ScrTag noteTag,
			ScrTag charTag, TextType textType, bool isParagraphStart, bool isNoteStart, bool isCellStart,
			bool inSidebar, bool isStudyBibleContent)
		{
			Text = text;
			VerseRef = verseRef.Clone();
			TextType = textType;
		}

		/// <summary>The text.</summary>
		public string Text { get; }
		/// <summary>The verse the text is in.</summary>
		public VerseRef VerseRef { get; }
		/// <summary>The kind of text.</summary>
		public TextType TextType { get; }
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
