/*
 * Four alert levels, Information through Question, each member marked StableAPI.
 */
namespace PtxUtils
{
	[StableAPI]
	public enum AlertLevel
	{
		[StableAPI]
		Information,
		[StableAPI]
		Warning,
		[StableAPI]
		Error,
		[StableAPI]
		Question
	}
}
