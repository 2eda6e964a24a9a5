/*
 * Covariant interface building a T from an XML string or file.
 */
namespace PtxUtils.Xml
{
	public interface IXmlParallelDeserializer<out T>
		where T : class, new()
	{
		T FromXmlString(string xml);
		T FromFile(string filename);
	}
}
