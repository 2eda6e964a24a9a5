using System.Xml.Linq;
using System.Xml.XPath;

namespace PtxUtils.Xml
{
	/// <summary>
	/// Extension methods on XML nodes.
	/// </summary>
	public static class XmlExtensions
	{
		/// <summary>
		/// The value of the element's attribute, or defaultValue when it has none of that name.
		/// </summary>
		public static string GetAttribute(this XElement element, XName name, string defaultValue)
		{
			XAttribute attribute = element.Attribute(name);
			return attribute != null ? attribute.Value : defaultValue;
		}

		/// <summary>
		/// Removes all child nodes of the node the navigator is on.
		/// </summary>
		public static void DeleteChildren(this XPathNavigator navigator)
		{
			while (navigator.MoveToFirstChild())
				navigator.DeleteSelf();
		}
	}
}
