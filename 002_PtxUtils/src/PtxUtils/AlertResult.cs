/*
 * Three alert answers (Yes, No and Cancel), each marked StableAPI.
 */
namespace PtxUtils
{
	[StableAPI]
	public enum AlertResult
	{
		[StableAPI]
		Yes,
		[StableAPI]
		No,
		[StableAPI]
		Cancel
	}
}
