using System.Collections.Generic;
using System.Xml.Serialization;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// List of lexeme keys
	/// </summary>
	[XmlRoot("ArrayOfLexeme")]
	public class ArrayOfLexeme
	{
		/// <summary>
		/// List of keys for lexemes making up this word
		/// </summary>
		[XmlElement("Lexeme")]
		public List<LexemeKey> Lexemes = new List<LexemeKey>();

		/// <summary>
		/// The parameterless constructor is needed by the XML serializer.
		/// </summary>
		public ArrayOfLexeme()
		{
		}

		/// ------------------------------------------------------------------------------------
		public ArrayOfLexeme(IEnumerable<LexemeKey> list)
		{
			// Copies the sequence so later changes to the source do not alter the stored analysis.
			Lexemes = new List<LexemeKey>(list);
		}
	}
}
