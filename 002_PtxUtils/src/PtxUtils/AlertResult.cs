namespace PtxUtils
{
	/// <summary>
	/// Outcome of an alert, independent of the exact button labels.
	/// </summary>
	[StableAPI]
	public enum AlertResult
	{
		[StableAPI]
		Positive,
		[StableAPI]
		Negative,
		[StableAPI]
		Cancel
	}
}
