namespace PtxUtils.Tenuto.Datatype.XSDLib
{
	/// <summary>
	/// abstraction of length measurement.
	/// </summary>
	public delegate int Measure(object o);
}
