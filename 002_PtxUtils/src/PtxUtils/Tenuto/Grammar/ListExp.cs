namespace PtxUtils.Tenuto.Grammar
{
	/// <summary>
	/// A list of values (the RELAX NG list pattern).
	/// </summary>
	public class ListExp
	{
	}
}
