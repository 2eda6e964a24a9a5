namespace Paratext.Data
{
	/// <summary>
	/// A client of an HTTP REST service (see <see cref="RESTClient"/>).
	/// </summary>
	public interface IRESTClient
	{
	}
}
