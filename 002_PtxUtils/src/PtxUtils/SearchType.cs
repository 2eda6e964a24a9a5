/*
 * Two search modes: exact match or prefix match.
 */
namespace PtxUtils
{
	public enum SearchType
	{
		Exact,
		Prefix
	}
}
