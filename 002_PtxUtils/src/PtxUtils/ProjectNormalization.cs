/*
 * Project Unicode normalization form: Undefined, NFC or NFD, each StableAPI.
 */
namespace PtxUtils
{
	[StableAPI]
	public enum ProjectNormalization
	{
		[StableAPI]
		Undefined,
		[StableAPI]
		NFC,
		[StableAPI]
		NFD
	}
}
