using System.Xml.Serialization;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// An item of a text that is a string, such as a word.
	/// </summary>
	public class StringItem
	{
		/// <summary>
		/// The string.
		/// </summary>
		[XmlText]
		public string Str;

		/// <summary>
		/// Constructor required for serializing.
		/// </summary>
		public StringItem()
		{
		}

		/// <summary>
		/// Creates the item of the given string.
		/// </summary>
		public StringItem(string str)
		{
			Str = str;
		}
	}
}
