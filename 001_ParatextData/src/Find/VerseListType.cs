namespace Paratext.Data.Find
{
	/// <summary>
	/// Kind of verse list, given to a handler by its creator.
	/// </summary>
	public enum VerseListType
	{
	}
}
