namespace PtxUtils.Tenuto.Grammar
{
	/// <summary>
	/// A fixed value of a grammar (the RELAX NG value pattern).
	/// </summary>
	public class ValueExp
	{
	}
}
