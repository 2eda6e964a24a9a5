/*
 * StableAPI interface exposing a settable Title string.
 */
namespace PtxUtils.Progress
{
	[StableAPI]
	public interface IProgressControl
	{
		[StableAPI]
		string Title { get; set; }
	}
}
