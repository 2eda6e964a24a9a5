namespace Paratext.Data.StudyBible
{
	/// <summary>
	/// Helpers for the markers of study Bible content.
	/// </summary>
	public static class StudyBibleUtils
	{
		/// <summary>
		/// True for the extended note markers of study Bibles: \ef (extended footnote), \efe
		/// (extended endnote) and \ex (extended cross reference).
		/// </summary>
		public static bool IsExtendedFootnoteMarker(string marker)
		{
			return marker == "ef" || marker == "efe" || marker == "ex";
		}
	}
}
