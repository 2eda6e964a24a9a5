using System;

namespace Paratext.Data.StudyBible
{
	/// <summary> Temporarily use a specific word comparer </summary>
	public class UseWordComparerIgnoringPunctuation : IDisposable
	{
		private BaseWordComparer _old;

		/// <summary> Constructor that saves and specifies different comparer </summary>
		public UseWordComparerIgnoringPunctuation()
		{
			_old = StudyBibleUtils.DefaultWordComparer;
			StudyBibleUtils.DefaultWordComparer = new WordComparerIgnoringPunctuation();
		}

		/// <summary> Restore original comparer </summary>
		public void Dispose()
		{
			StudyBibleUtils.DefaultWordComparer = _old;
		}
	}
}
