using System;
using System.Collections.Generic;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// Walks a list of USFM tokens one at a time, keeping a <see cref="UsfmParserState"/> of
	/// what is open (book line, paragraphs, character styles, notes, tables, sidebars) and telling a
	/// <see cref="UsfmParserSink"/> (if any) what starts and ends. A non-nested character style
	/// closes the character styles open in its paragraph or note; a verse closes open character
	/// styles and notes; a paragraph closes everything but a sidebar; a chapter or book closes all.
	/// </summary>
	public class UsfmParser
	{
		private readonly ScrText scrText;
		private readonly ScrStylesheet scrStylesheet;
		private readonly UsfmParserSink sink;
		private List<UsfmToken> tokens;
		private UsfmParserState state;
		private bool tokensPreserveWhitespace;
		private int index;
		// Tokens before this index are parsed but not reported to the sink (they were reported
		// with an earlier marker, e.g. \ca after \c or \cat after \f).
		private int quietUntil;

		/// <summary>
		/// A parser of the tokens from the given state, reporting to sink (which may be null).
		/// tokensPreserveWhitespace tells that the tokens were made keeping all whitespace.
		/// </summary>
		public UsfmParser(ScrText scrText, ScrStylesheet scrStylesheet, List<UsfmToken> tokens, UsfmParserState state,
			UsfmParserSink sink, bool tokensPreserveWhitespace)
		{
			this.scrText = scrText;
			this.scrStylesheet = scrStylesheet;
			this.tokens = tokens ?? throw new ArgumentNullException(nameof(tokens));
			this.state = state ?? throw new ArgumentNullException(nameof(state));
			this.sink = sink;
			this.tokensPreserveWhitespace = tokensPreserveWhitespace;
		}

		/// <summary>
		/// A parser of the tokens starting at the given verse.
		/// </summary>
		public UsfmParser(ScrText scrText, ScrStylesheet scrStylesheet, List<UsfmToken> tokens, VerseRef verseRef,
			UsfmParserSink sink)
			: this(scrText, scrStylesheet, tokens, new UsfmParserState(scrText, scrStylesheet, verseRef), sink, false)
		{
		}

		/// <summary>
		/// A parser at the same place as another (with a copy of its state), reporting to sink.
		/// </summary>
		public UsfmParser(UsfmParser other, UsfmParserSink sink)
			: this(other.scrText, other.scrStylesheet, other.tokens, new UsfmParserState(other.state), sink,
				other.tokensPreserveWhitespace)
		{
			index = other.index;
		}

		/// <summary>The token last parsed.</summary>
		public UsfmToken Token { get; private set; }

		/// <summary>The state after the token last parsed.</summary>
		public UsfmParserState State => state;

		/// <summary>
		/// Moves this parser to where another stands: its tokens and place, and (with copyState) a
		/// copy of its state.
		/// </summary>
		public void UpdateParser(UsfmParser other, bool copyState)
		{
			tokens = other.tokens;
			index = other.index;
			quietUntil = other.quietUntil;
			tokensPreserveWhitespace = other.tokensPreserveWhitespace;
			Token = other.Token;
			if (copyState)
				state.CopyFrom(other.state);
		}

		/// <summary>
		/// Parses the next token. Returns false when there are no more.
		/// </summary>
		public bool ProcessToken()
		{
			if (index >= tokens.Count)
				return false;

			UsfmToken token = tokens[index];
			Token = token;
			state.ParaStart = false;
			state.CellStart = false;
			if (token.Type == UsfmTokenType.Verse || token.Type == UsfmTokenType.Chapter)
				state.VerseOffset = 0;
			else
				state.VerseOffset = state.NextVerseOffset;

			switch (token.Type)
			{
			case UsfmTokenType.Book:
				StartBook(token);
				break;
			case UsfmTokenType.Chapter:
				StartChapter(token);
				break;
			case UsfmTokenType.Verse:
				StartVerse(token);
				break;
			case UsfmTokenType.Paragraph:
				StartParagraph(token);
				break;
			case UsfmTokenType.Character:
			case UsfmTokenType.Unknown:
				StartCharacter(token);
				break;
			case UsfmTokenType.Note:
				StartNote(token);
				break;
			case UsfmTokenType.End:
				End(token);
				break;
			case UsfmTokenType.Milestone:
			case UsfmTokenType.MilestoneEnd:
				if (Reporting)
					sink.Milestone(state, token.Marker, token.Type == UsfmTokenType.Milestone, token.Attributes);
				break;
			case UsfmTokenType.Text:
				// Unless the tokens keep all whitespace, the space of the line break before a book,
				// chapter or paragraph marker is told as no text of the paragraph it ends.
				UsfmTokenType? next = index + 1 < tokens.Count ? tokens[index + 1].Type : null;
				bool lineEnd = next == UsfmTokenType.Book || next == UsfmTokenType.Chapter || next == UsfmTokenType.Paragraph;
				ReportText(lineEnd && !tokensPreserveWhitespace ? token.Text.TrimEnd(' ') : token.Text);
				break;
			}

			state.NextVerseOffset = state.VerseOffset + token.ToUsfm(false, true).Length;
			index++;
			return true;
		}

		/// <summary>
		/// Closes every open element, telling the sink.
		/// </summary>
		public void CloseAll()
		{
			while (state.Stack.Count > 0)
				CloseTop();
		}

		private bool Reporting => sink != null && index >= quietUntil;

		#region Tokens
		private void StartBook(UsfmToken token)
		{
			CloseAll();
			int bookNum = token.HasData ? Canon.BookIdToNumber(token.Data) : 0;
			if (bookNum > 0 && (state.VerseRef.IsDefault || state.VerseRef.BookNum != bookNum))
				state.VerseRef = new VerseRef(bookNum, 1, 0, Versification);
			Push(UsfmElementTypes.Book, token.Marker, null);
			if (Reporting)
				sink.StartBook(state, token.Marker, token.Data);
		}

		private void StartChapter(UsfmToken token)
		{
			CloseAll();
			if (token.HasData && !state.VerseRef.IsDefault)
			{
				VerseRef verseRef = state.VerseRef.Clone();
				try
				{
					verseRef.Chapter = token.Data;
					verseRef.VerseNum = 0;
					state.VerseRef = verseRef;
				}
				catch (Exception)
				{
					// A chapter number that is not a number leaves the verse as it was.
				}
			}
			if (!Reporting)
				return;
			string altNumber = null;
			string pubNumber = null;
			int next = index + 1;
			altNumber = ReadEnclosedNumber(ref next, "ca");
			if (next < tokens.Count && tokens[next].Type == UsfmTokenType.Paragraph && tokens[next].Marker == "cp" &&
				next + 1 < tokens.Count && tokens[next + 1].Type == UsfmTokenType.Text)
			{
				pubNumber = tokens[next + 1].Text.Trim();
				next += 2;
			}
			sink.Chapter(state, token.Data, token.Marker, altNumber, pubNumber);
			quietUntil = Math.Max(quietUntil, next);
		}

		private void StartVerse(UsfmToken token)
		{
			while (state.Stack.Count > 0 && (Top.Type == UsfmElementTypes.Char || Top.Type == UsfmElementTypes.Note))
				CloseTop();
			if (token.HasData && !state.VerseRef.IsDefault)
			{
				VerseRef verseRef = state.VerseRef.Clone();
				try
				{
					verseRef.Verse = token.Data;
					state.VerseRef = verseRef;
				}
				catch (Exception)
				{
					// A verse number that is not a number leaves the verse as it was.
				}
			}
			if (!Reporting)
				return;
			int next = index + 1;
			string altNumber = ReadEnclosedNumber(ref next, "va");
			string pubNumber = ReadEnclosedNumber(ref next, "vp");
			sink.Verse(state, token.Data, token.Marker, altNumber, pubNumber);
			quietUntil = Math.Max(quietUntil, next);
		}

		private void StartParagraph(UsfmToken token)
		{
			ScrTag tag = scrStylesheet.GetTag(token.Marker);
			if (token.Marker == "tr")
			{
				while (state.Stack.Count > 0 && Top.Type != UsfmElementTypes.Table && Top.Type != UsfmElementTypes.Sidebar)
					CloseTop();
				if (state.Stack.Count == 0 || Top.Type != UsfmElementTypes.Table)
				{
					Push(UsfmElementTypes.Table, "", tag);
					if (Reporting)
						sink.StartTable(state);
				}
				Push(UsfmElementTypes.Row, token.Marker, tag);
				state.ParaStart = true;
				if (Reporting)
					sink.StartRow(state, token.Marker);
				return;
			}

			UsfmParserElement sidebar = state.Stack.LastOrDefault(e => e.Type == UsfmElementTypes.Sidebar);
			if (sidebar != null && sidebar.Tag.Endmarker == token.Marker)
			{
				while (state.Stack.Count > 0 && Top != sidebar)
					CloseTop();
				CloseTop();
				return;
			}

			while (state.Stack.Count > 0 && Top.Type != UsfmElementTypes.Sidebar)
				CloseTop();
			if (tag.HasProperty("sidebar") && tag.Endmarker != null)
			{
				int next = index + 1;
				string category = ReadEnclosedNumber(ref next, "cat");
				Push(UsfmElementTypes.Sidebar, token.Marker, tag);
				if (Reporting)
				{
					sink.StartSidebar(state, token.Marker, category, FindEnd(tag.Endmarker, UsfmElementTypes.Sidebar));
					quietUntil = Math.Max(quietUntil, next);
				}
				return;
			}

			Push(UsfmElementTypes.Para, token.Marker, tag, token.Attributes);
			state.ParaStart = true;
			if (Reporting)
				sink.StartPara(state, token.Marker, tag.StyleType == ScrStyleType.scUnknownStyle, token.Attributes);
		}

		private void StartCharacter(UsfmToken token)
		{
			string marker = token.Marker.TrimStart('+');
			ScrTag tag = scrStylesheet.GetTag(marker);
			bool inRow = state.Stack.Any(e => e.Type == UsfmElementTypes.Row);
			if (inRow && tag.OccursUnder.Contains("tr"))
			{
				while (state.Stack.Count > 0 && Top.Type != UsfmElementTypes.Row)
					CloseTop();
				Push(UsfmElementTypes.Cell, token.Marker, tag);
				state.CellStart = true;
				if (Reporting)
					sink.StartCell(state, token.Marker, CellAlignment(marker), ColumnSpan(marker));
				return;
			}

			if (!token.Marker.StartsWith("+", StringComparison.Ordinal))
			{
				while (state.Stack.Count > 0 && Top.Type == UsfmElementTypes.Char)
					CloseTop();
			}
			Push(UsfmElementTypes.Char, marker, tag, token.Attributes);
			if (Reporting)
			{
				sink.StartChar(state, marker, FindEnd(marker + "*", UsfmElementTypes.Char), token.Type == UsfmTokenType.Unknown,
					token.Attributes);
			}
		}

		private void StartNote(UsfmToken token)
		{
			ScrTag tag = scrStylesheet.GetTag(token.Marker);
			Push(UsfmElementTypes.Note, token.Marker, tag);
			if (!Reporting)
				return;
			int next = index + 1;
			string category = ReadEnclosedNumber(ref next, "cat");
			sink.StartNote(state, token.Marker, token.Data, category, FindEnd(token.Marker + "*", UsfmElementTypes.Note));
			quietUntil = Math.Max(quietUntil, next);
		}

		private void End(UsfmToken token)
		{
			string marker = token.Marker.TrimEnd('*').TrimStart('+');
			int found = state.Stack.FindLastIndex(e => e.Marker == marker &&
				(e.Type == UsfmElementTypes.Char || e.Type == UsfmElementTypes.Note));
			if (found < 0)
			{
				if (Reporting)
					sink.Unmatched(state, token.Marker);
				return;
			}
			while (state.Stack.Count > found)
				CloseTop();
		}

		private void ReportText(string text)
		{
			if (!Reporting || string.IsNullOrEmpty(text))
				return;
			string[] parts = text.Split(new[] { "//" }, StringSplitOptions.None);
			for (int i = 0; i < parts.Length; i++)
			{
				if (i > 0)
					sink.OptBreak(state);
				if (parts[i].Length > 0)
					sink.Text(state, parts[i]);
			}
		}
		#endregion

		#region Helpers
		private UsfmParserElement Top => state.Stack[state.Stack.Count - 1];

		private ScrVers Versification => scrText?.Settings.Versification;

		private void Push(UsfmElementTypes type, string marker, ScrTag tag, NamedAttribute[] attributes = null)
		{
			state.Stack.Add(new UsfmParserElement(type, marker, tag ?? scrStylesheet.GetTag(marker), attributes)
			{
				Quiet = sink != null && index < quietUntil
			});
		}

		/// <summary>
		/// Closes the innermost element, telling the sink (unless the element's start was not told).
		/// </summary>
		private void CloseTop()
		{
			UsfmParserElement element = Top;
			state.Stack.RemoveAt(state.Stack.Count - 1);
			if (!Reporting || element.Quiet)
				return;
			switch (element.Type)
			{
			case UsfmElementTypes.Book:
				sink.EndBook(state, element.Marker);
				break;
			case UsfmElementTypes.Para:
				sink.EndPara(state, element.Marker);
				break;
			case UsfmElementTypes.Char:
				sink.EndChar(state, element.Marker, element.Attributes);
				break;
			case UsfmElementTypes.Note:
				sink.EndNote(state, element.Marker);
				break;
			case UsfmElementTypes.Table:
				sink.EndTable(state);
				break;
			case UsfmElementTypes.Row:
				sink.EndRow(state, element.Marker);
				break;
			case UsfmElementTypes.Cell:
				sink.EndCell(state, element.Marker);
				break;
			case UsfmElementTypes.Sidebar:
				sink.EndSidebar(state, element.Marker);
				break;
			}
		}

		/// <summary>
		/// Reads "\marker text\marker*" at tokens[next] (e.g. \ca 2\ca*), moving next past it;
		/// returns the text or null.
		/// </summary>
		private string ReadEnclosedNumber(ref int next, string marker)
		{
			if (next + 2 < tokens.Count && tokens[next].Type == UsfmTokenType.Character && tokens[next].Marker == marker &&
				tokens[next + 1].Type == UsfmTokenType.Text && tokens[next + 2].Type == UsfmTokenType.End &&
				tokens[next + 2].Marker == marker + "*")
			{
				string text = tokens[next + 1].Text.Trim();
				next += 3;
				if (next < tokens.Count && tokens[next].Type == UsfmTokenType.Text && tokens[next].Text.Trim().Length == 0)
					next++;
				return text;
			}
			return null;
		}

		/// <summary>
		/// True when the end marker of an element of the given type follows before the element must
		/// end anyway: a character style at the next paragraph or verse, a note at the next
		/// paragraph, a sidebar at the next chapter; notes met on the way are skipped.
		/// </summary>
		private bool FindEnd(string endMarker, UsfmElementTypes type)
		{
			string bareEnd = endMarker.TrimStart('+');
			int noteDepth = 0;
			for (int i = index + 1; i < tokens.Count; i++)
			{
				UsfmToken token = tokens[i];
				switch (token.Type)
				{
				case UsfmTokenType.End:
					if (noteDepth == 0 && token.Marker.TrimStart('+') == bareEnd)
						return true;
					if (noteDepth > 0 && scrStylesheet.GetTag(token.Marker.TrimEnd('*')).StyleType == ScrStyleType.scNoteStyle)
						noteDepth--;
					break;
				case UsfmTokenType.Note:
					if (type == UsfmElementTypes.Char)
						noteDepth++;
					break;
				case UsfmTokenType.Paragraph:
					if (token.Marker == bareEnd)
						return true;
					if (type != UsfmElementTypes.Sidebar)
						return false;
					break;
				case UsfmTokenType.Book:
				case UsfmTokenType.Chapter:
					return false;
				case UsfmTokenType.Verse:
					if (type == UsfmElementTypes.Char)
						return false;
					break;
				}
			}
			return false;
		}

		private static string CellAlignment(string marker)
		{
			if (marker.StartsWith("thc", StringComparison.Ordinal) || marker.StartsWith("tcc", StringComparison.Ordinal))
				return "center";
			if (marker.StartsWith("thr", StringComparison.Ordinal) || marker.StartsWith("tcr", StringComparison.Ordinal))
				return "end";
			return "start";
		}

		private static int ColumnSpan(string marker)
		{
			int dash = marker.LastIndexOf('-');
			if (dash < 0)
				return 0;
			int firstStart = dash;
			while (firstStart > 0 && char.IsDigit(marker[firstStart - 1]))
				firstStart--;
			if (int.TryParse(marker.Substring(firstStart, dash - firstStart), out int first) &&
				int.TryParse(marker.Substring(dash + 1), out int last) && last > first)
			{
				return last - first + 1;
			}
			return 0;
		}
		#endregion
	}
}
