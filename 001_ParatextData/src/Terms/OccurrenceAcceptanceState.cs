namespace Paratext.Data.Terms
{
	/// <summary>
	/// Whether a filter shows an occurrence of a biblical term.
	/// </summary>
	public enum OccurrenceAcceptanceState
	{
		/// <summary>The occurrence is shown</summary>
		Accepted,
		/// <summary>The occurrence is not shown</summary>
		Rejected,
		/// <summary>The occurrence is in a book the project does not have</summary>
		OutsideCreatedBooks,
		/// <summary>The occurrence is outside the verse range of the location filter</summary>
		OutsideVerseRange
	}
}
