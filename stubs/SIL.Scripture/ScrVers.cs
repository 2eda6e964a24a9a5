// Stand-in for the SIL.Scripture library (ScrVers), written from what the callers in 001/002 use.
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SIL.Scripture
{
	/// <summary>
	/// A versification: how many chapters each book has and how many verses each chapter has, and
	/// how its verses map to those of other versifications. Two instances with the same name are
	/// equal. In XML it is written as the number of its <see cref="ScrVersType"/> (for example
	/// "4" for English), or as its name when it is not a standard one.
	/// </summary>
	public sealed class ScrVers : IXmlSerializable
	{
		private static ScrVers english;
		private static ScrVers original;

		/// <summary>
		/// For XML deserialization only.
		/// </summary>
		private ScrVers()
		{
		}

		internal ScrVers(Versification data)
		{
			Data = data;
		}

		/// <summary>
		/// Gets a standard versification.
		/// </summary>
		/// <exception cref="ArgumentException">The type is Unknown.</exception>
		public ScrVers(ScrVersType type)
		{
			Data = Versification.Table.Implementation.Get(type);
		}

		/// <summary>
		/// Gets a versification by name: a standard one ("English", "Original", ...) or one loaded
		/// into <see cref="Versification.Table"/>.
		/// </summary>
		/// <exception cref="ArgumentException">No versification has this name.</exception>
		public ScrVers(string name)
		{
			Data = Versification.Table.Implementation.Get(name) ??
				throw new ArgumentException("Unknown versification: " + name, nameof(name));
		}

		/// <summary>Gets the English versification.</summary>
		public static ScrVers English => english ?? (english = new ScrVers(ScrVersType.English));

		/// <summary>Gets the Original versification (Hebrew Old Testament, Greek New Testament).</summary>
		public static ScrVers Original => original ?? (original = new ScrVers(ScrVersType.Original));

		internal Versification Data { get; private set; }

		/// <summary>Gets the name (for a standard versification, the name of its type).</summary>
		public string Name => Data.Name;

		/// <summary>Gets the type; Unknown for a versification that is not a standard one.</summary>
		public ScrVersType Type => Data.Type;

		/// <summary>Gets whether this is a customization of another versification.</summary>
		public bool IsCustomized => Data.BaseVersification != null;

		/// <summary>Gets the versification this one customizes, or null.</summary>
		public ScrVers BaseVersification => Data.BaseVersification == null ? null : new ScrVers(Data.BaseVersification);

		/// <summary>
		/// Gets the last chapter of a book.
		/// </summary>
		public int GetLastChapter(int bookNum)
		{
			return Data.GetLastChapter(bookNum);
		}

		/// <summary>
		/// Gets the last verse of a chapter (0 when the book has no such chapter).
		/// </summary>
		public int GetLastVerse(int bookNum, int chapterNum)
		{
			return Data.GetLastVerse(bookNum, chapterNum);
		}

		/// <summary>
		/// Gets whether a verse is excluded from this versification.
		/// </summary>
		public bool IsExcluded(int bbbcccvvv)
		{
			return Data.IsExcluded(bbbcccvvv);
		}

		/// <summary>
		/// Changes a reference to this versification, mapping its verses.
		/// </summary>
		public void ChangeVersification(ref VerseRef vref)
		{
			vref.ChangeVersification(this);
		}

		/// <summary>
		/// Maps a BBBCCCVVV of another versification to this versification.
		/// </summary>
		/// <param name="bbbcccvvv">The verse in <paramref name="fromVersification"/>.</param>
		/// <param name="fromVersification">The versification of the verse; null to take the
		/// numbers as they stand.</param>
		public int ChangeVersification(int bbbcccvvv, ScrVers fromVersification)
		{
			return Map(bbbcccvvv, fromVersification, this);
		}

		/// <summary>
		/// Changes a reference to this versification, mapping each verse of a bridge or sequence on
		/// its own and keeping the segments.
		/// </summary>
		/// <param name="vref">The reference to change.</param>
		/// <param name="newRef">The changed reference.</param>
		/// <returns>False when the verses of a bridge or sequence mapped to different chapters, in
		/// which case <paramref name="newRef"/> is only the first verse.</returns>
		public bool ChangeVersificationWithRanges(VerseRef vref, out VerseRef newRef)
		{
			newRef = vref;
			return newRef.ChangeVersificationWithRanges(this);
		}

		/// <summary>
		/// Maps a BBBCCCVVV from one versification to another through the Original versification.
		/// A null versification on either side leaves the numbers as they are.
		/// </summary>
		internal static int Map(int bbbcccvvv, ScrVers from, ScrVers to)
		{
			if (from == null || to == null || from == to)
				return bbbcccvvv;
			return to.Data.FromOriginal(from.Data.ToOriginal(bbbcccvvv));
		}

		/// <summary>
		/// Gets whether the other object is a versification of the same name.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is ScrVers other && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Gets a hash code of the name.
		/// </summary>
		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(Name);
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Gets whether two versifications are equal (both null, or of the same name).
		/// </summary>
		public static bool operator ==(ScrVers a, ScrVers b)
		{
			return ReferenceEquals(a, b) || (a is object && a.Equals(b));
		}

		/// <summary>
		/// Gets whether two versifications differ.
		/// </summary>
		public static bool operator !=(ScrVers a, ScrVers b)
		{
			return !(a == b);
		}

		/// <summary>
		/// No schema (IXmlSerializable).
		/// </summary>
		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Reads the versification from the element's text: a <see cref="ScrVersType"/> number or a
		/// name. An unknown number or name reads as English.
		/// </summary>
		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			string text = reader.ReadElementContentAsString().Trim();
			if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int number) &&
				number != (int)ScrVersType.Unknown && Enum.IsDefined(typeof(ScrVersType), number))
			{
				Data = Versification.Table.Implementation.Get((ScrVersType)number);
			}
			else
				Data = Versification.Table.Implementation.Get(text) ?? English.Data;
		}

		/// <summary>
		/// Writes the versification as its type number, or as its name when it has no type.
		/// </summary>
		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			writer.WriteString(Type == ScrVersType.Unknown ? Name : ((int)Type).ToString(CultureInfo.InvariantCulture));
		}
	}
}
