/*
 * Builder taking named parameters with a validation context, then creating a Datatype.
 */
namespace org.relaxng.datatype
{
	public interface DatatypeBuilder
	{
		void AddParameter(string name, string strValue, ValidationContext context);
		Datatype CreateDatatype();
	}
}
