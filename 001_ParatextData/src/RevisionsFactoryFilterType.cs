namespace Paratext.Data
{
	/// <summary>
	/// The built-in filters of a project's version history.
	/// </summary>
	public enum RevisionsFactoryFilterType
	{
		/// <summary>All versions.</summary>
		AllItems,
		/// <summary>Versions the current user made.</summary>
		ChangedByMe
	}
}
