namespace PtxUtils.Tenuto.Grammar
{
	/// <summary>
	/// An element of a grammar (the RELAX NG element pattern).
	/// </summary>
	public class ElementExp
	{
	}
}
