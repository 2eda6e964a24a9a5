namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// How hard a book is to translate; it chooses which verses-per-day rate of a task applies.
	/// </summary>
	public enum BookDifficultyLevel
	{
		/// <summary>The easiest books.</summary>
		Easiest,
		/// <summary>Easy books.</summary>
		Easy,
		/// <summary>Books of moderate difficulty (the default).</summary>
		Moderate,
		/// <summary>Difficult books.</summary>
		Difficult
	}
}
