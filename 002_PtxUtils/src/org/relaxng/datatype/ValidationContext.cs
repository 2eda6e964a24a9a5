/*
 * Context that resolves namespace prefixes and checks entity and notation names.
 */
namespace org.relaxng.datatype
{
	public interface ValidationContext
	{
		string ResolveNamespacePrefix(string prefix);
		bool IsUnparsedEntity(string entityName);
		bool IsNotation(string notationName);
	}
}
