using System.Xml.Serialization;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// An item of a text that is a string, such as a word.
	/// </summary>
	public class StringItem : Item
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

		/// <summary>
		/// The string.
		/// </summary>
		public override string ToString()
		{
			return Str;
		}

		/// <summary>
		/// Equal to an item of the same kind with the same string.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj != null && obj.GetType() == GetType() && ((StringItem)obj).Str == Str;
		}

		/// <summary>
		/// Hash of the string.
		/// </summary>
		public override int GetHashCode()
		{
			return Str == null ? 0 : Str.GetHashCode();
		}
	}
}
