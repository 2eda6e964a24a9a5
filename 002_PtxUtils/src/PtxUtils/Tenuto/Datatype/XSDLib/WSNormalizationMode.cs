namespace PtxUtils.Tenuto.Datatype.XSDLib
{
	/// <summary>
	/// Whitespace normalization mode.
	/// </summary>
	public enum WSNormalizationMode
	{
		/// <summary>
		/// How whitespace in a value is treated before it is checked.
		/// </summary>
		Preserve,
		Replace,
		Collapse
	}
}
