/*
 * Delegate comparing two objects and returning an Order, which may be UNDECIDABLE.
 */
namespace PtxUtils.Tenuto.Datatype.XSDLib
{
	public delegate Order Comparator(object o1, object o2);
}
