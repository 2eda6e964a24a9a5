namespace PtxUtils.Tenuto.Datatype.XSDLib
{
	/// <summary>
	/// Result of COMPARISON used in comparators.
	/// </summary>
	public enum Order
	{
		/// <summary>
		/// LESS is explicitly 0; the following members are numbered in order from it.
		/// </summary>
		LESS = 0,
		EQUAL,
		GREATER,
		UNDECIDABLE
	}
}
