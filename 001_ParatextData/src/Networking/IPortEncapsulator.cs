namespace Paratext.Data.Networking
{
	/// <summary>
	/// A peer that asks and answers questions by UDP on the local network (see <see cref="PortEncapsulator"/>).
	/// </summary>
	public interface IPortEncapsulator
	{
	}
}
