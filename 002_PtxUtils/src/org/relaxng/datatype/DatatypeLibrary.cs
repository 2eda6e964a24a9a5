/*
 * Library giving a builder for a base type name, or a Datatype directly.
 */
namespace org.relaxng.datatype
{
	public interface DatatypeLibrary
	{
		DatatypeBuilder CreateDatatypeBuilder(string baseTypeLocalName);
		Datatype CreateDatatype(string localTypeName);
	}
}
