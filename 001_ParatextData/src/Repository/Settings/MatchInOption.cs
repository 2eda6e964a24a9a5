namespace Paratext.Data.Repository.Settings
{
	/// <summary>
	/// The kind of text a search is limited to.
	/// </summary>
	public enum MatchInOption
	{
		/// <summary>
		/// No limit: the project's book text (the default).
		/// </summary>
		All,

		/// <summary>
		/// Study Bible additions that were added or replace text.
		/// </summary>
		AddedOrReplaced,

		/// <summary>
		/// Study Bible extended notes.
		/// </summary>
		ExtendedNotes,

		/// <summary>
		/// Study Bible sidebars.
		/// </summary>
		Sidebars,

		/// <summary>
		/// All study Bible additions.
		/// </summary>
		AllAdditions,

		/// <summary>
		/// The base project of the study Bible.
		/// </summary>
		BaseProject
	}
}
