using System;
using System.Xml.Serialization;
using SIL.Scripture;
using PtxUtils;

namespace Paratext.Data.Terms
{
	/// ------------------------------------------------------------------------------------
	/// <summary>
	/// DEPRECATED - DO NOT IMPLEMENT NEW FEATURES WITH THIS TYPE! (See below.)
	///
	/// This class stores and parses a legacy 12 character form of Biblical Term references.
	/// To be concrete, legacy BT references took the form BBBCCCVVVNNN where the first portion
	/// is the 3 digit USFM book code, the next portion is the 3 digit chapter number, and
	/// the next portion is the 3 digit verse number. The final three numbers were historically
	/// used to "occurrence number" within a verse, though that feature turned out to be unreliable
	/// and was deprecated. The final three characters will typically be "000", though this class
	/// supports parsing and serializing the form with other final characters.
	///
	/// This class has a members for the original "verse text" and for a parsed "verse ref", and
	/// it will lazily parse the text as needed and store the result.
	///
	/// ENHANCE: This dependency on the variable length 12 character text form requires the need
	/// to serialize series of Verses into a common element. It's code like this that led to
	/// the need for SerializableListWrapper. This functionality should be replaced,
	/// prioritizing readability over other concerns, with a method which uses VerseRefs
	/// directly. This would assume that occurrences, if needed, would be tracked elsewhere.
	///
	/// XmlSerializer requires that only primitive types be marked with the XmlText attribute. The type of
	/// this member must be a string since the serializer does not know how to serialize the core value types.
	/// </summary>
	/// ------------------------------------------------------------------------------------
	public class Verse : IComparable<Verse>
	{
		private string verseText;
		/// <summary>
		/// A default VerseRef marks "not parsed yet"; the getter fills it from verseText on first
		/// use.
		/// </summary>
		private VerseRef verseRef = new VerseRef();

		/// <summary>
		/// Deprecated - Please do not access externally. Use VerseRef instead.
		///
		/// Get the current verse text form.
		/// </summary>
		[XmlText]
		public string VerseText
		{
			get
			{
				return verseText;
			}
			set { verseText = value; }
		}

		private ScrVers versification;

		/// <summary>
		/// XmlIgnored so that serialization doesn't include this in the 12 char Verse string
		/// </summary>
		[XmlIgnore]
		public ScrVers Versification
		{
			set
			{
				versification = value;
				// Before the first parse only the field is stored, and the lazy parse in the
				// getter picks it up. After that the cached reference is updated in place.
				if (!verseRef.IsDefault)
					verseRef.Versification = value;
			}
		}

		/// <summary>
		/// Get the VerseRef value. If the text form changed more recently, then substitute the
		/// text value instead.
		/// </summary>
		[XmlIgnore]
		public VerseRef VerseRef
		{
			get
			{
				// Parses lazily. Null or empty text throws ArgumentException here, so CompareTo
				// and ToString throw as well.
				if (verseRef.IsDefault)
					verseRef = GetVerseRefFromText(verseText, versification);
				return verseRef;
			}
			set
			{
				// BBBCCCVVV is numeric, so leading zeros are restored: book 1, chapter 2, verse 3
				// gives 1002003, padded to "001002003". The two characters after the nine digits
				// are kept only from legacy text of 11 or more characters, never from the "GEN
				// 1:1" form; otherwise "00" is appended.
				string bbbcccvvv = value.BBBCCCVVV.ToString().PadLeft(9, '0');
				// Last 2 = occurrence. If there was a text ref form, preserve this
				if (verseText != null && verseText.Length >= 11 && !IsStandardRefForm(verseText))
					verseText = bbbcccvvv + verseText.Substring(9, 2);
				else
					verseText = bbbcccvvv + "00";
				verseRef = value;
			}
		}

		/// <summary/>
		public int CompareTo(Verse other)
		{
			return VerseRef.CompareTo(other.VerseRef);
		}

		/// <summary>
		/// True for text like "MAT 5:3": a known three-letter book id followed by a space. Legacy
		/// digit strings have a digit at index 3 and fail.
		/// </summary>
		static bool IsStandardRefForm(string refText)
		{
			return refText.Length > 3 && refText[3] == ' ' &&
				Canon.BookIdToNumber(refText.Substring(0, 3)) != 0;
		}

		/// <summary>
		/// Gets the verse reference from a BBBCCCVVV9OO string. (OO is obsolete and not parsed.)
		/// </summary>
		/// <param name="text">Reference text</param>
		/// <param name="versification">The versification.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException"></exception>
		public static VerseRef GetVerseRefFromText(string text, ScrVers versification)
		{
			if (string.IsNullOrEmpty(text))
				throw new ArgumentException("Reference was empty");
			// The standard form is also accepted and handed straight to VerseRef.
			if (IsStandardRefForm(text))
				return new VerseRef(text, versification);
			// Only the first nine characters are read; any occurrence digits after them are
			// ignored.
			if (text.Length < 9)
				throw new ArgumentException("Reference not in expected format of BBBCCCVVV: " + text);
			string book = text.Substring(0, 3);
			string chapter = text.Substring(3, 3);
			string verse = text.Substring(6, 3);
			int bookNum;
			// Only the book part is checked here; chapter and verse digits go unchecked into the
			// reference string.
			if (!Int32.TryParse(book, out bookNum))
				throw new ArgumentException("Invalid book number in <Verse> entry: " + text);
			book = Canon.BookNumberToId(bookNum);
			// Strips leading zeros but keeps one digit: "005" becomes "5" and "000" becomes "0".
			// So "001002003000" becomes the id for book 1 followed by " 2:3".
			while (chapter.Length > 1 && chapter[0] == '0')
				chapter = chapter.Substring(1);
			while (verse.Length > 1 && verse[0] == '0')
				verse = verse.Substring(1);
			return new VerseRef(book + ' ' + chapter + ':' + verse, versification);
		}

		/// <summary>
		/// Carries over the cached parse and the versification with the text, so the copy needs no
		/// re-parse.
		/// </summary>
		internal Verse Clone()
		{
			return new Verse {
				verseText = verseText,
				verseRef = verseRef,
				versification = versification
			};
		}

		/// <summary>
		/// Uses the VerseRef value as the string form. Lazily translates from text if needed.
		/// </summary>
		public override string ToString()
		{
			return VerseRef.ToString();
		}

		/// <summary>
		/// Does the verse text reference have a token number specified?
		/// </summary>
		/// <returns></returns>
		public bool HasTokenNumber()
		{
			// Check if verse has text embedded in ref
			if (verseText.Length < 14)
				return false;
			// Check trailing data for embedded text
			for (int i = verseText.Length - 1; i > -1; i--)
				if (!char.IsDigit(verseText[i]))
					return false;
			// True only for text of 14 or more characters that are all digits; the 11-character
			// form written by the VerseRef setter never qualifies.
			return true;
		}
	}
}
