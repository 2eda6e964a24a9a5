namespace PtxUtils
{
	/// <summary>
	/// An XML-serializable dictionary of strings by string.
	/// </summary>
	public class SerializableStringDictionary : SerializableDictionary<string, string>
	{
	}
}
