using System.Xml.Serialization;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Something counted in the verses of a corpus: a word, a phrase, a stem, a group of word
	/// forms. Items of the same kind and content are equal, so they can key dictionaries. The
	/// kinds listed here can be stored in XML (gloss corrections).
	/// </summary>
	[XmlInclude(typeof(WordItem))]
	[XmlInclude(typeof(StemItem))]
	[XmlInclude(typeof(PhraseItem))]
	public abstract class Item
	{
		/// <summary>
		/// The item as plain text, without the marks ToString may add; the same as ToString
		/// unless a kind of item says otherwise.
		/// </summary>
		public virtual string ToSimpleString()
		{
			return ToString();
		}
	}
}
