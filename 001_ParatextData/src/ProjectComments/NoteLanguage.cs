/*
 * Serializable description of a language used by project notes, with XML names chosen through
 * attributes: Id is stored as the Key attribute, and DisplayName and HtmlLang under other element
 * names. NoteLanguageField holds a name stored as an attribute and a value stored as element text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Paratext.Data.Languages;

namespace Paratext.Data.ProjectComments
{
	public class NoteLanguage : ILanguage
	{
		[XmlAttribute(AttributeName = "Key")] public string Id { get; set; }

		[XmlElement(ElementName = "LanguageName")]
		public string DisplayName { get; set; }

		public string FontName { get; set; }

		public int FontSize { get; set; }
		
		public string FontFeatures { get; set; }

		[XmlElement(ElementName = "HtmlLanguage")]
		public string HtmlLang { get; set; }

		public bool RightToLeft { get; set; }

		/// <summary>
		/// Kept apart from Id, which NoteLanguages sets to the display name when this is null.
		/// </summary>
		public string LanguageId;

		[XmlElement("Field")] public List<NoteLanguageField> Fields;

		/// <summary>
		/// A human friendly name for debugging
		/// </summary>
		public override string ToString()
		{
			return DisplayName;
		}
	}

	public class NoteLanguageField
	{
		/// <summary>
		/// Used by XmlSerializer; starts Value empty instead of null.
		/// </summary>
		public NoteLanguageField()
		{
			Value = "";
		}

		public NoteLanguageField(string name, string value)
		{
			Name = name;
			Value = value;
		}

		[XmlAttribute]
		public string Name;
		[XmlText]
		public string Value;
	}
}
