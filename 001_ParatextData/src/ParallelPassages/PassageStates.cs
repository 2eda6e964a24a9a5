namespace Paratext.Data.ParallelPassages
{
	/// <summary>
	/// The review state of a parallel passage.
	/// </summary>
	public enum PassageStates
	{
		/// <summary>Not reviewed.</summary>
		Unfinished,
		/// <summary>Reviewed, and its text has not changed since.</summary>
		Finished,
		/// <summary>Reviewed, but its text has changed since.</summary>
		Outdated,
		/// <summary>Its book is not among the books checked for parallel passages.</summary>
		IgnoredBook,
		/// <summary>The project has no text for the passage.</summary>
		MissingText
	}
}
