namespace Paratext.Data.Filters
{
	/// <summary>
	/// The groups in which available filters are listed, in the order they are raised.
	/// </summary>
	public enum FilterSection
	{
		/// <summary>Built-in filters.</summary>
		Standard,
		/// <summary>Custom filters saved in the project.</summary>
		CustomSaved,
		/// <summary>Custom filters not yet saved.</summary>
		CustomUnsaved,
		/// <summary>The place for defining a new filter.</summary>
		Customize
	}
}
