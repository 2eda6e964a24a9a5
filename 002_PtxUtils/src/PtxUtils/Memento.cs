using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using PtxUtils.Xml;

namespace PtxUtils
{
	/// <summary>
	/// Saves objects to XML and reads them back through XmlSerializer. Serializers are made once
	/// per type. A type can have a parallel deserializer registered (AddParallelDeserializer),
	/// which GetXml then uses to read files of that type.
	/// </summary>
	public static class Memento
	{
		private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();
		private static readonly ConcurrentDictionary<Type, IXmlParallelDeserializer<object>> parallelDeserializers =
			new ConcurrentDictionary<Type, IXmlParallelDeserializer<object>>();
		private static readonly XmlSerializerNamespaces noNamespaces = CreateNoNamespaces();

		private static XmlSerializerNamespaces CreateNoNamespaces()
		{
			var ns = new XmlSerializerNamespaces();
			ns.Add("", "");
			return ns;
		}

		/// <summary>
		/// The serializer for the type (made once and kept).
		/// </summary>
		public static XmlSerializer CreateXmlSerializer(Type type)
		{
			return serializers.GetOrAdd(type, t => new XmlSerializer(t));
		}

		/// <summary>
		/// Registers the deserializer that GetXml uses for files of type T.
		/// </summary>
		public static void AddParallelDeserializer<T>(IXmlParallelDeserializer<T> deserializer) where T : class, new()
		{
			parallelDeserializers[typeof(T)] = deserializer;
		}

		#region Reading
		/// <summary>
		/// Reads a T from an XML file. A missing file, or one that is not XML of a T, gives
		/// default(T) (the second with a trace warning).
		/// </summary>
		public static T GetXml<T>(string path)
		{
			if (!File.Exists(path))
				return default(T);
			try
			{
				if (parallelDeserializers.TryGetValue(typeof(T), out var parallel))
					return (T)parallel.FromFile(path);
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					return Deserialize<T>(stream);
			}
			catch (Exception e) when (e is InvalidOperationException || e is XmlException)
			{
				Trace.TraceWarning("Could not read {0} from {1}: {2}", typeof(T).Name, path, e.Message);
				return default(T);
			}
		}

		/// <summary>
		/// Reads a T from the bytes of an XML file; null or empty data gives default(T).
		/// </summary>
		public static T GetXml<T>(byte[] data)
		{
			if (data == null || data.Length == 0)
				return default(T);
			using (var stream = new MemoryStream(data))
				return Deserialize<T>(stream);
		}

		/// <summary>
		/// Reads a T from XML text; name says where the text comes from, for error messages.
		/// </summary>
		public static T GetXml<T>(TextReader reader, string name)
		{
			string xml = reader.ReadToEnd();
			try
			{
				return FromXmlString<T>(xml);
			}
			catch (InvalidOperationException e)
			{
				throw new InvalidOperationException("Could not read " + typeof(T).Name + " from " + name + ": " + e.Message, e);
			}
		}

		/// <summary>
		/// Reads a T from a stream of XML.
		/// </summary>
		public static T Deserialize<T>(Stream stream)
		{
			using (var reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = false }))
				return (T)CreateXmlSerializer(typeof(T)).Deserialize(reader);
		}

		/// <summary>
		/// Reads a T from XML text (a parallel deserializer, when one is registered for T).
		/// </summary>
		public static T FromXmlString<T>(this string xml)
		{
			if (parallelDeserializers.TryGetValue(typeof(T), out var parallel))
				return (T)parallel.FromXmlString(xml);
			return (T)FromXmlString(typeof(T), xml);
		}

		/// <summary>
		/// Reads an object of the given type from XML text.
		/// </summary>
		public static object FromXmlString(Type type, string xml)
		{
			using (var reader = new StringReader(xml.RemoveBOM()))
				return CreateXmlSerializer(type).Deserialize(reader);
		}
		#endregion

		#region Writing
		/// <summary>
		/// Writes the object to an XML file (UTF-8, indented), through a temporary file that then
		/// replaces the old one, so a failed write leaves the old file whole.
		/// </summary>
		public static void SetXml<T>(T obj, string path)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!string.IsNullOrEmpty(dir))
				Directory.CreateDirectory(dir);
			string temp = path + ".tmp";
			// Written as T (not as the object's own type), so that GetXml<T> reads it back.
			using (var writer = XmlWriter.Create(temp, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
				CreateXmlSerializer(typeof(T)).Serialize(writer, obj, noNamespaces);
			File.Move(temp, path, true);
		}

		/// <summary>
		/// The object as UTF-8 XML bytes (no byte order mark).
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <param name="indent">Indent the elements.</param>
		/// <param name="omitXmlDeclaration">Leave out the &lt;?xml ...?&gt; declaration.</param>
		public static byte[] ToXmlBytes(object obj, bool indent, bool omitXmlDeclaration)
		{
			using (var stream = new MemoryStream())
			{
				var settings = new XmlWriterSettings
				{
					Encoding = new UTF8Encoding(false),
					Indent = indent,
					OmitXmlDeclaration = omitXmlDeclaration
				};
				using (var writer = XmlWriter.Create(stream, settings))
					CreateXmlSerializer(obj.GetType()).Serialize(writer, obj, noNamespaces);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The object as XML text.
		/// </summary>
		/// <param name="obj">The object.</param>
		/// <param name="indent">Indent the elements.</param>
		/// <param name="omitXmlDeclaration">Leave out the &lt;?xml ...?&gt; declaration.</param>
		public static string ToXmlString(object obj, bool indent, bool omitXmlDeclaration)
		{
			return ToXmlString(obj.GetType(), obj, indent, omitXmlDeclaration);
		}

		/// <summary>
		/// The object as XML text, written as the given type (a base type of the object's). Its
		/// declaration names UTF-8, the encoding the text is stored in.
		/// </summary>
		public static string ToXmlString(Type type, object obj, bool indent, bool omitXmlDeclaration)
		{
			var settings = new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = omitXmlDeclaration };
			var sb = new StringBuilder();
			using (var writer = XmlWriter.Create(new Utf8StringWriter(sb), settings))
				CreateXmlSerializer(type).Serialize(writer, obj, noNamespaces);
			return sb.ToString();
		}

		private sealed class Utf8StringWriter : StringWriter
		{
			public Utf8StringWriter(StringBuilder sb) : base(sb)
			{
			}

			public override Encoding Encoding => Encoding.UTF8;
		}
		#endregion

		/// <summary>
		/// A deep copy of the object, made by writing it to XML and reading it back (so only what
		/// XmlSerializer writes is copied). Null gives default(T).
		/// </summary>
		public static T Clone<T>(T obj)
		{
			if (obj == null)
				return default(T);
			using (var stream = new MemoryStream(ToXmlBytes(obj, false, false)))
				return (T)CreateXmlSerializer(obj.GetType()).Deserialize(stream);
		}
	}
}
