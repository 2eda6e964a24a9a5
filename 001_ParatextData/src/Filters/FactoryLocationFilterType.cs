namespace Paratext.Data.Filters
{
	/// <summary>
	/// The built-in location filters.
	/// </summary>
	public enum FactoryLocationFilterType
	{
		/// <summary>Not a built-in filter.</summary>
		Unknown,
		/// <summary>All items, wherever they are.</summary>
		AllItems,
		/// <summary>Items in the current verse.</summary>
		Verse,
		/// <summary>Items in the current section.</summary>
		Section,
		/// <summary>Items in the current chapter.</summary>
		Chapter,
		/// <summary>Items in the current book.</summary>
		Book,
		/// <summary>Items in chapters the user can edit.</summary>
		AssignedToMe
	}
}
