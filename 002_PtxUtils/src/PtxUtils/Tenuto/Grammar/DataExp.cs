namespace PtxUtils.Tenuto.Grammar
{
	/// <summary>
	/// Typed data of a grammar (the RELAX NG data pattern).
	/// </summary>
	public class DataExp
	{
	}
}
