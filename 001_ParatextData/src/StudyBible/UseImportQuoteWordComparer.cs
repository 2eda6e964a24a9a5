using System;

namespace Paratext.Data.StudyBible
{
	/// <summary> Temporarily use a specific word comparer </summary>
	public class UseImportQuoteWordComparer : IDisposable
	{
		private BaseWordComparer _old;

		/// <summary> Constructor that saves and specifies different comparer </summary>
		public UseImportQuoteWordComparer(char[] ignoreInQuote, char[] ignoreInText)
		{
			_old = StudyBibleUtils.DefaultWordComparer;
			StudyBibleUtils.DefaultWordComparer = new ImportQuoteWordComparer(ignoreInQuote, ignoreInText);
		}

		/// <summary> Restore original comparer </summary>
		public void Dispose()
		{
			StudyBibleUtils.DefaultWordComparer = _old;
		}
	}
}
