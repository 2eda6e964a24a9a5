/*
 * Event data that bundles a ScrText with a book number, chapter number and WriteLock; all four are
 * set once by the constructor and are read-only afterwards.
 */
using System;

namespace Paratext.Data
{
	public class TextChangedEventArgs : EventArgs
	{
		public readonly ScrText ScrText;
		public readonly int BookNum;
		public readonly int ChapterNum;
		public readonly WriteLock TextLock;

		public TextChangedEventArgs(ScrText scrText, int bookNum, int chapterNum, WriteLock textLock)
		{
			ScrText = scrText;
			BookNum = bookNum;
			ChapterNum = chapterNum;
			TextLock = textLock;
		}
	}
}
