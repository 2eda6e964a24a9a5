namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// What a passage selection (<see cref="SelectedBooks"/>) stands for.
	/// </summary>
	public enum PassageType
	{
		/// <summary>All the books.</summary>
		AllBooks,
		/// <summary>The book of the current reference.</summary>
		CurrentBook,
		/// <summary>The current translation priority.</summary>
		CurrentPriority,
		/// <summary>Books chosen by the user and not saved.</summary>
		UnsavedCustomSelection
	}
}
