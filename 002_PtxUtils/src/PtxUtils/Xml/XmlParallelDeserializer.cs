using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace PtxUtils.Xml
{
	/// <summary>
	/// Reads a T from XML by rules on the child elements of the root: each rule names a child
	/// element and says how its content is read and given to the T. The elements of a parallel
	/// rule are deserialized on several threads and handed over together, in document order.
	/// Children that no rule names are skipped.
	/// </summary>
	public sealed class XmlParallelDeserializer<T> : IXmlParallelDeserializer<T> where T : class, new()
	{
		private readonly Dictionary<string, Rule> rules = new Dictionary<string, Rule>();

		private sealed class Rule
		{
			public Func<string, object> Read;
			public Action<T, object> Set;
			public Action<T, object[]> SetAll;
		}

		/// <summary>
		/// Elements of this name are deserialized as TItem (XmlSerializer, with the element as
		/// root) and each is given to set.
		/// </summary>
		public void AddDeserializingRule<TItem>(string elementName, Action<T, object> set)
		{
			var serializer = new XmlSerializer(typeof(TItem), new XmlRootAttribute(elementName));
			rules[elementName] = new Rule { Read = xml => Deserialize(serializer, xml), Set = set };
		}

		/// <summary>
		/// Elements of this name are deserialized as TItem in parallel; all of them are given to
		/// set at once, in document order.
		/// </summary>
		public void AddParallelDeserializingRule<TItem>(string elementName, Action<T, object[]> set)
		{
			var serializer = new XmlSerializer(typeof(TItem), new XmlRootAttribute(elementName));
			rules[elementName] = new Rule { Read = xml => Deserialize(serializer, xml), SetAll = set };
		}

		/// <summary>
		/// The text of elements of this name is converted to TItem (invariant culture) and given
		/// to set.
		/// </summary>
		public void AddSimpleRule<TItem>(string elementName, Action<T, object> set)
		{
			rules[elementName] = new Rule
			{
				Read = xml =>
				{
					using (var reader = XmlReader.Create(new StringReader(xml)))
					{
						reader.MoveToContent();
						string text = reader.ReadElementContentAsString();
						return Convert.ChangeType(text, typeof(TItem), CultureInfo.InvariantCulture);
					}
				},
				Set = set
			};
		}

		/// <summary>
		/// Reads a T from XML text.
		/// </summary>
		public T FromXmlString(string xml)
		{
			using (var reader = XmlReader.Create(new StringReader(xml.RemoveBOM())))
				return Read(reader);
		}

		/// <summary>
		/// Reads a T from an XML file.
		/// </summary>
		public T FromFile(string filename)
		{
			using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (var reader = XmlReader.Create(stream))
				return Read(reader);
		}

		private T Read(XmlReader reader)
		{
			var result = new T();
			var parallel = new Dictionary<string, List<string>>();
			reader.MoveToContent();
			if (reader.IsEmptyElement)
				return result;
			reader.Read();
			while (!reader.EOF)
			{
				if (reader.NodeType == XmlNodeType.EndElement)
					break;
				if (reader.NodeType != XmlNodeType.Element)
				{
					reader.Read();
					continue;
				}
				string name = reader.LocalName;
				if (!rules.TryGetValue(name, out Rule rule))
				{
					reader.Skip();
					continue;
				}
				string outer = reader.ReadOuterXml();
				if (rule.SetAll != null)
				{
					if (!parallel.TryGetValue(name, out List<string> list))
						parallel[name] = list = new List<string>();
					list.Add(outer);
				}
				else
					rule.Set(result, rule.Read(outer));
			}
			foreach (var pair in parallel)
			{
				Rule rule = rules[pair.Key];
				object[] items = pair.Value.AsParallel().AsOrdered().Select(rule.Read).ToArray();
				rule.SetAll(result, items);
			}
			return result;
		}

		private static object Deserialize(XmlSerializer serializer, string xml)
		{
			using (var reader = new StringReader(xml))
				return serializer.Deserialize(reader);
		}
	}
}
