using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PtxUtils
{
	/// <summary>
	/// A dictionary that XmlSerializer can write and read: each pair is an "item" element holding
	/// the key's element and then the value's element.
	/// </summary>
	[XmlRoot("dictionary")]
	public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
	{
		/// <summary>
		/// No schema is given.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the pairs written by WriteXml.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			var keySerializer = new XmlSerializer(typeof(TKey));
			var valueSerializer = new XmlSerializer(typeof(TValue));
			bool isEmpty = reader.IsEmptyElement;
			reader.Read();
			if (isEmpty)
				return;

			reader.MoveToContent();
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				reader.ReadStartElement("item");
				var key = (TKey)keySerializer.Deserialize(reader);
				var value = (TValue)valueSerializer.Deserialize(reader);
				reader.ReadEndElement();
				this[key] = value;
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes each pair as an "item" element.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			var keySerializer = new XmlSerializer(typeof(TKey));
			var valueSerializer = new XmlSerializer(typeof(TValue));
			foreach (var pair in this)
			{
				writer.WriteStartElement("item");
				keySerializer.Serialize(writer, pair.Key);
				valueSerializer.Serialize(writer, pair.Value);
				writer.WriteEndElement();
			}
		}
	}
}
