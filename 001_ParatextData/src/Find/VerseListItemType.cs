namespace Paratext.Data.Find
{
	/// <summary>
	/// How an item of a verse list is shown.
	/// </summary>
	public enum VerseListItemType
	{
		/// <summary>Information.</summary>
		Information,
		/// <summary>A warning.</summary>
		Warning,
		/// <summary>An error.</summary>
		Error,
		/// <summary>An item with extended data.</summary>
		Extended
	}
}
