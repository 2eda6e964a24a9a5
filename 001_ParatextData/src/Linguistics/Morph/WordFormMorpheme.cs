/*
 * XML serialization classes for a morpheme whose realization element carries a morph type
 * attribute and its form as text.
 */
using System.Xml.Serialization;

namespace Paratext.Data.Linguistics.Morph
{
	[XmlRoot("morpheme")]
	public class WordFormMorpheme
	{
		[XmlElement("realization")]
		public WordFormRealization Realization;
	}

	[XmlRoot("realization")]
	public class WordFormRealization
    {
		[XmlAttribute("morphType")]
		public MorphemeType MorphemeType { get; set; }
		/// <summary>
		/// Read from the realization element's inner text rather than from a child element.
		/// </summary>
		[XmlText]
		public string Realization { get; set; }
	}
}
