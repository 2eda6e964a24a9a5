/*
 * Interface asking whether a token accepts each kind of grammar expression, or text.
 */
using PtxUtils.Tenuto.Grammar;

namespace PtxUtils.Tenuto.Verifier
{
	public interface Token
	{
		bool Accepts(ListExp exp);
		bool Accepts(ElementExp exp);
		bool Accepts(AttributeExp exp);
		bool Accepts(DataExp exp);
		bool Accepts(ValueExp exp);
		bool AcceptsText();
	}


}
