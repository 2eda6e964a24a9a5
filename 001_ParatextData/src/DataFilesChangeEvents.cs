/*
 * Event arguments that name a project: one for a change in the books it holds, one for a chapter
 * error in a book, which handlers may cancel.
 */
using System;
using System.ComponentModel;

namespace Paratext.Data
{
	public class ScrTextBooksPresentChangedEventArgs : EventArgs
	{
		public readonly ScrText ScrText;

		public ScrTextBooksPresentChangedEventArgs(ScrText scrText)
		{
			ScrText = scrText;
		}
	}

	public class ScrTextChapterizationErrorEventArgs : CancelEventArgs
	{
		public readonly ScrText ScrText;
		public readonly int BookNum;
		public readonly string Message;

		public ScrTextChapterizationErrorEventArgs(ScrText scrText, int bookNum, string message)
		{
			ScrText = scrText;
			BookNum = bookNum;
			Message = message;
		}
	}
}
