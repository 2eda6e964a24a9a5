using System.Xml.Serialization;

namespace Paratext.Data.Linguistics
{
	/// <summary>
	/// A range of characters in a string: its start index and its length.
	/// </summary>
	public struct StringRange
	{
		/// <summary>
		/// Creates the range of the given length that starts at the given index.
		/// </summary>
		public StringRange(int index, int length)
		{
			Index = index;
			Length = length;
		}

		/// <summary>
		/// Index of the first character of the range.
		/// </summary>
		[XmlAttribute("Index")]
		public int Index { get; set; }

		/// <summary>
		/// Number of characters in the range.
		/// </summary>
		[XmlAttribute("Length")]
		public int Length { get; set; }

		/// <summary>
		/// Index just after the last character of the range.
		/// </summary>
		[XmlIgnore]
		public int End => Index + Length;

		/// <summary>
		/// The part of the text this range covers.
		/// </summary>
		public string Substring(string text)
		{
			return text.Substring(Index, Length);
		}

		/// <summary>
		/// True when the two ranges share at least one character.
		/// </summary>
		public bool Overlaps(StringRange other)
		{
			return Index < other.End && other.Index < End;
		}
	}
}
