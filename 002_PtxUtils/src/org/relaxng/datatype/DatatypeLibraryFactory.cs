/*
 * Factory returning the DatatypeLibrary for a namespace URI.
 */
namespace org.relaxng.datatype
{
	public interface DatatypeLibraryFactory
	{
		DatatypeLibrary createDatatypeLibrary(string namespaceURI);
	}
}
