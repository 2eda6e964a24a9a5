namespace PtxUtils.Tenuto.Grammar
{
	/// <summary>
	/// An attribute of a grammar (the RELAX NG attribute pattern).
	/// </summary>
	public class AttributeExp
	{
	}
}
