/*
 * Five button combinations an alert can offer, each marked StableAPI.
 */
namespace PtxUtils
{
	[StableAPI]
	public enum AlertButtons
	{
		[StableAPI]
		Ok,
		[StableAPI]
		OkCancel,
		[StableAPI]
		YesNo,
		[StableAPI]
		YesNoCancel,
		[StableAPI]
		RetryCancel
	}
}
