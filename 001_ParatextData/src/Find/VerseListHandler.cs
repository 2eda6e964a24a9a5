namespace Paratext.Data.Find
{
	/// <summary>
	/// Describes the lookup that made a verse list.
	/// </summary>
	public interface VerseListHandler
	{
	}
}
