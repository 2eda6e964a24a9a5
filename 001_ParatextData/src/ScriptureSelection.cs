using System;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A piece of text selected in a verse (or a range of verses): the verse, the selected text,
	/// its offset in the verse's USFM and the text around it.
	/// </summary>
	public class ScriptureSelection : IComparable<ScriptureSelection>
	{
		/// <summary>
		/// A selection of nothing at the start of a verse.
		/// </summary>
		public ScriptureSelection(VerseRef verseRef) : this(verseRef, "", 0)
		{
		}

		/// <summary>
		/// A selection of the given text at the given offset in a verse.
		/// </summary>
		public ScriptureSelection(VerseRef verseRef, string selectedText, int startPosition)
			: this(verseRef, selectedText, startPosition, "", "")
		{
		}

		/// <summary>
		/// A selection of the given text at the given offset in a verse, with the text around it.
		/// </summary>
		public ScriptureSelection(VerseRef verseRef, string selectedText, int startPosition, string contextBefore,
			string contextAfter)
			: this(verseRef, verseRef, selectedText, startPosition, contextBefore, contextAfter)
		{
		}

		/// <summary>
		/// A selection that runs from one verse to another.
		/// </summary>
		public ScriptureSelection(VerseRef verseRef, VerseRef endVerseRef, string selectedText, int startPosition,
			string contextBefore, string contextAfter)
		{
			VerseRef = verseRef;
			EndVerseRef = endVerseRef;
			SelectedText = selectedText ?? "";
			StartPosition = startPosition;
			ContextBefore = contextBefore ?? "";
			ContextAfter = contextAfter ?? "";
		}

		/// <summary>The verse where the selection starts.</summary>
		public VerseRef VerseRef { get; set; }

		/// <summary>The verse where the selection ends.</summary>
		public VerseRef EndVerseRef { get; set; }

		/// <summary>The selected text.</summary>
		public string SelectedText { get; set; }

		/// <summary>The offset of the selected text in the USFM of its verse.</summary>
		public int StartPosition { get; set; }

		/// <summary>The text just before the selection.</summary>
		public string ContextBefore { get; set; }

		/// <summary>The text just after the selection.</summary>
		public string ContextAfter { get; set; }

		/// <summary>
		/// Orders selections by verse, then by offset in the verse.
		/// </summary>
		public int CompareTo(ScriptureSelection other)
		{
			if (other == null)
				return 1;
			int result = VerseRef.CompareTo(other.VerseRef);
			return result != 0 ? result : StartPosition.CompareTo(other.StartPosition);
		}

		/// <summary>
		/// The verse and the selected text.
		/// </summary>
		public override string ToString()
		{
			return VerseRef + " \"" + SelectedText + "\" @" + StartPosition;
		}

		/// <summary>
		/// Moves white space at the start of the selected text into the context before it.
		/// </summary>
		public void TrimStart()
		{
			string trimmed = SelectedText.TrimStart();
			int moved = SelectedText.Length - trimmed.Length;
			ContextBefore += SelectedText.Substring(0, moved);
			StartPosition += moved;
			SelectedText = trimmed;
		}

		/// <summary>
		/// Moves white space at the end of the selected text into the context after it.
		/// </summary>
		public void TrimEnd()
		{
			string trimmed = SelectedText.TrimEnd();
			ContextAfter = SelectedText.Substring(trimmed.Length) + ContextAfter;
			SelectedText = trimmed;
		}

		/// <summary>
		/// Widens the selection to whole words: word-forming characters next to it (or around an
		/// empty selection) are taken from the contexts into the selected text.
		/// </summary>
		public void ExpandSelectionToNearestWord(CharacterCategorizer categorizer)
		{
			if (SelectedText.Length == 0 || categorizer.IsWordFormingCharacter(SelectedText[0], true))
			{
				int start = ContextBefore.Length;
				while (start > 0 && categorizer.IsWordFormingCharacter(ContextBefore[start - 1], true))
					start--;
				SelectedText = ContextBefore.Substring(start) + SelectedText;
				StartPosition -= ContextBefore.Length - start;
				ContextBefore = ContextBefore.Substring(0, start);
			}
			if (SelectedText.Length == 0 || categorizer.IsWordFormingCharacter(SelectedText[SelectedText.Length - 1], true))
			{
				int end = 0;
				while (end < ContextAfter.Length && categorizer.IsWordFormingCharacter(ContextAfter[end], true))
					end++;
				SelectedText += ContextAfter.Substring(0, end);
				ContextAfter = ContextAfter.Substring(end);
			}
		}

		/// <summary>
		/// A selection of nothing at no verse, for reading a selection from XML.
		/// </summary>
		public ScriptureSelection() : this(new VerseRef(), "", 0)
		{
		}
	}
}
