// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SIL.WritingSystems
{
	/// <summary>
	/// Reads and writes a writing-system definition as an LDML file. The file holds the identity
	/// of the writing system:
	/// &lt;ldml&gt;&lt;identity&gt;&lt;language type="en"/&gt;&lt;script type="Latn"/&gt;&lt;territory type="US"/&gt;&lt;variant type="fonipa-x-abc"/&gt;&lt;/identity&gt;&lt;/ldml&gt;
	/// (script, territory and variant only when present); the id of the definition is the file name
	/// without ".ldml".
	/// </summary>
	public class LdmlDataMapper
	{
		/// <summary>
		/// A mapper for definitions made by the factory. Reading fills the definition the caller
		/// gives, so this stand-in has no use for the factory.
		/// </summary>
		public LdmlDataMapper(WritingSystemFactoryBase<WritingSystemDefinition> writingSystemFactory)
		{
		}

		/// <summary>
		/// Reads the file into the definition. A file that can't be read or isn't LDML with a
		/// language throws, unless errorHandler is given: then it is called and the definition is
		/// left as it was.
		/// </summary>
		public void Read(string filePath, WritingSystemDefinition ws, Action<Exception> errorHandler)
		{
			try
			{
				XElement identity = XDocument.Load(filePath).Root is XElement root && root.Name == "ldml"
					? root.Element("identity") : null;
				string language = Type(identity, "language");
				if (language == "")
					throw new InvalidDataException("Not an LDML file with a language: " + filePath);
				ws.LanguageTag = IetfLanguageTag.Join(language, Type(identity, "script"), Type(identity, "territory"),
					Type(identity, "variant"));
				ws.Id = Path.GetFileNameWithoutExtension(filePath);
				ws.IsChanged = false;
			}
			catch (Exception e) when (errorHandler != null)
			{
				errorHandler(e);
			}
		}

		/// <summary>
		/// Writes the definition to the file, replacing it.
		/// </summary>
		internal void Write(string filePath, WritingSystemDefinition ws)
		{
			if (!IetfLanguageTag.TryGetParts(ws.LanguageTag, out string language, out string script, out string region,
				out string variants))
			{
				throw new ArgumentException("Not a well-formed language tag: " + ws.LanguageTag);
			}
			var identity = new XElement("identity", new XElement("language", new XAttribute("type", language)));
			if (script != "")
				identity.Add(new XElement("script", new XAttribute("type", script)));
			if (region != "")
				identity.Add(new XElement("territory", new XAttribute("type", region)));
			if (variants != "")
				identity.Add(new XElement("variant", new XAttribute("type", variants)));
			var settings = new XmlWriterSettings { Indent = true, IndentChars = "\t", Encoding = new UTF8Encoding(false) };
			using (XmlWriter writer = XmlWriter.Create(filePath, settings))
				new XDocument(new XElement("ldml", identity)).Save(writer);
		}

		/// <summary>
		/// The type attribute of the named child, or "".
		/// </summary>
		private static string Type(XElement identity, string name)
		{
			return (string)identity?.Element(name)?.Attribute("type") ?? "";
		}
	}
}
