/*
 * ID-related type kinds, serialized in XML under the type name RngIDType.
 */
using System.Xml.Serialization;

namespace org.relaxng.datatype
{
	[XmlType("RngIDType")]
	public enum IDType
	{
		ID_TYPE_NULL, ID_TYPE_ID, ID_TYPE_IDREF, ID_TYPE_IDREFS
	}
}
