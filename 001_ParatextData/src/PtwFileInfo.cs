/*
 * Holds a snapshot of one book file's text, path, modification time and encoder, read once when
 * the object is created. It serves as an IGetText source that returns the whole text whatever
 * reference is asked for, and it never raises TextChanged.
 */
using System;
using Paratext.Data.Encodings;
using SIL.Scripture;
using System.Diagnostics.CodeAnalysis;

namespace Paratext.Data
{
	public class PtwFileInfo : IGetText
	{
		public string FilePath;
		public DateTime ModificationDateTime;
		public int BookNum;
		public StringEncoder Encoder;
		public string Text;

		public PtwFileInfo()
		{
		}

		public PtwFileInfo(ScrText scrText, int bookNum)
		{
			BookNum = bookNum;

			FilePath = scrText.BookFilePath(bookNum);
			ModificationDateTime = FileUtils.GetModificationDate(FilePath);
			Encoder = scrText.Settings.Encoder;
			FileUtils.ReadFile(FilePath, out Text, Encoder);
		}

		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			// Text is null after the parameterless constructor, so an empty string is returned
			// instead.
			return Text ?? "";
		}

		public event EventHandler<TextChangedEventArgs> TextChanged
		{
			add
			{
				// The text is constant
			}
			remove
			{
				// The text is constant
			}
		}

		public override string ToString()
		{
			var result = FilePath;
			if (!string.IsNullOrEmpty(Text))
			{
				result += " (";
				// For example, a 50-character text shows its first 30 characters followed by
				// "...".
				result += Text.Substring(0, Math.Min(30, Text.Length));
				if (Text.Length > 30)
					result += "...";
				result += ")";
			}

			return result;
		}
	}
}
