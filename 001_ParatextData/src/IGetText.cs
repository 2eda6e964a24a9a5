using System;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A source of USFM text by reference.
	/// </summary>
	public interface IGetText
	{
		/// <summary>
		/// Gets the USFM of the chapter of <paramref name="vref"/> (or of its whole book when
		/// <paramref name="singleChapter"/> is false).
		/// </summary>
		string GetText(VerseRef vref, bool singleChapter, bool doMapIn);

		/// <summary>
		/// Raised when the text changes.
		/// </summary>
		event EventHandler<TextChangedEventArgs> TextChanged;
	}
}
