/*
 * Outcomes of a help search: successful, no click, or no hits.
 */
namespace PtxUtils
{
	public enum HelpSearchResult
	{
		Successful,
		NoClick,
		NoHits
	}
}
