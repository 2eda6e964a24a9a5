/*
 * Validator fed character ranges piecewise, then asked or checked for validity.
 */
namespace org.relaxng.datatype
{
	public interface DatatypeStreamingValidator
	{
		void AddCharacters(char[] buf, int start, int len);
		bool IsValid();
		void CheckValid();
	}
}
