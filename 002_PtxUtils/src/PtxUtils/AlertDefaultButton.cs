/*
 * Enum naming the first, second or third button, each marked StableAPI.
 */
namespace PtxUtils
{
	[StableAPI]
	public enum AlertDefaultButton
	{
		[StableAPI]
		Button1,
		[StableAPI]
		Button2,
		[StableAPI]
		Button3
	}
}
