using JetBrains.Annotations;
using Paratext.Data.StudyBible;

namespace Paratext.Data
{
	/// <summary>
	/// Extension methods for UsfmToken.
	/// </summary>
	public static class UsfmTokenEx
	{
		/// <summary>
		/// True for the study-bible sidebar marker and for any marker StudyBibleUtils treats as an
		/// extended footnote.
		/// </summary>
		public static bool IsStudyBibleMarker([NotNull] this UsfmToken token)
		{
			return
				token.Marker == "esb" ||
				StudyBibleUtils.IsExtendedFootnoteMarker(token.Marker);
		}

		/// <summary>
		/// Is the marker for the token used to signal a footnote?
		/// Used when doing semantic mapping to other types of documents.
		/// </summary>
		public static bool IsFootNoteMarker([NotNull] this UsfmToken token)
		{
			// Footnotes, cross references and endnotes all count; other note kinds such as
			// study-bible markers do not.
			return token.Marker == "f" ||
				token.Marker == "x" ||
				token.Marker == "fe";
		}
	}
}
