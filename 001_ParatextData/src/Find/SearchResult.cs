/*
 * Carries how many matches a search found and whether it was canceled.
 */
namespace Paratext.Data.Find
{
	public class SearchResult
	{
		public int NumberFound;
		public bool SearchCanceled;

		public SearchResult(int count, bool canceled)
		{
			NumberFound = count;
			SearchCanceled = canceled;
		}
	}
}
