using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Paratext.LexicalContracts;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// Key representing a lexeme in the lexicon
	/// </summary>
	[XmlRoot("Lexeme")]
	public sealed class LexemeKey
	{
		/// <summary>
		/// Group 2 is lazy so an optional trailing ":digits" goes to group 3 instead of the form;
		/// "Word:abc:2" gives form "abc" and homograph 2, while "Word:abc" keeps homograph 1.
		/// </summary>
		private static Regex idRegex = new Regex("^(\\w+):(.*?)(:[0-9]+)?$", RegexOptions.Compiled);
		[XmlAttribute("Type")]
		public LexemeType Type;
		[XmlAttribute("Form")]
		public string LexicalForm;
		[XmlAttribute("Homograph")]
		public int Homograph = 1;

		/// <summary>
		/// Key constructor used by XML serializer
		/// </summary>
		public LexemeKey()
		{
		}

		/// <summary>
		/// Constructor taking three arguments.
		/// </summary>
		public LexemeKey(ScrText scrText, LexemeType type, string lexicalForm)
			: this(scrText, type, lexicalForm, 1)
		{
		}

		/// <summary>
		/// Constructor taking four arguments.
		/// </summary>
		public LexemeKey(ScrText scrText, LexemeType type, string lexicalForm, int homograph)
		{
			Type = type;
			LexicalForm = lexicalForm;
			Homograph = homograph;
		}


		/// <summary>
		/// Constructor taking a single ID argument
		/// </summary>
		public LexemeKey(ScrText scrText, string id)
		{
			// The scrText argument is not used in parsing; the id alone decides the key.
			Match m = idRegex.Match(id);
			if (!m.Success)
				throw new ArgumentException("Match on id failed: " + id);
			// The type name must match a LexemeType member exactly, or Enum.Parse throws.
			Type = (LexemeType)Enum.Parse(typeof(LexemeType), m.Groups[1].Value);
			LexicalForm = m.Groups[2].Value;
			// Group 3 includes the leading colon, so a length over 1 means digits follow it.
			if (m.Groups[3].Length > 1)
				Homograph = Int32.Parse(m.Groups[3].Value.Substring(1), System.Globalization.CultureInfo.InvariantCulture);
		}


		/// <summary>
		/// Gets the Paratext lexicon ID for this lexeme key
		/// </summary>
		public string Id
		{
			get
			{
				// Homograph 1 is left out of the id, so this round-trips with the id constructor:
				// "Stem:run" and "Stem:run:2".
				return Homograph == 1 ? $"{Type}:{LexicalForm}" : $"{Type}:{LexicalForm}:{Homograph}";
			}
		}

		/// ------------------------------------------------------------------------------------
		public override bool Equals(object obj)
		{
			// Lexical form is compared ordinally; the scrText given to the constructors plays no
			// part in equality.
			return obj is LexemeKey key &&
				Type == key.Type &&
				LexicalForm == key.LexicalForm &&
				Homograph == key.Homograph;
		}

		/// ------------------------------------------------------------------------------------
		public override int GetHashCode()
		{
			// Combine using + instead of ^ because ^ usually gives substantial bias in low-order
			// bits and we have many LexicalForms that differ only in low-order bits.
			return Type.GetHashCode() ^ (LexicalForm.GetHashCode() + Homograph);
		}

		/// ------------------------------------------------------------------------------------
		public override string ToString()
		{
			return Id;
		}
	}
}
