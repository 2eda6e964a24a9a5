// Stand-in for the SIL.Scripture library (VerseRef), written from what the callers in 001/002 use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace SIL.Scripture
{
	/// <summary>
	/// A Scripture reference such as "GEN 1:1", "MAT 5:3-10" (a bridge), "PSA 3:2,4" (a sequence)
	/// or "GEN 1:1a" (a segment), in a versification. It is a value: copies are independent.
	/// </summary>
	/// <remarks>
	/// The verse text is kept as given; <see cref="VerseNum"/> is its first number. References are
	/// ordered by book, chapter and verse number, then by verse text; the versification does not
	/// take part in the order (it does in equality).
	/// </remarks>
	public struct VerseRef : IComparable<VerseRef>, IComparable, IEquatable<VerseRef>, IScrVerseRef
	{
		/// <summary>
		/// Whether a reference exists in its versification.
		/// </summary>
		public enum ValidStatusType
		{
			/// <summary>The reference exists.</summary>
			Valid,
			/// <summary>The reference has no versification.</summary>
			UnknownVersification,
			/// <summary>The book, chapter or a verse is not in the versification.</summary>
			OutOfRange,
			/// <summary>The verse text can't be parsed, or its verses are not in increasing order.</summary>
			InvalidVerse
		}

		private int bookNum;
		private int chapterNum;
		private int verseNum;
		/// <summary>The verse text when it is not just <see cref="verseNum"/> (bridge, segment, ...).</summary>
		private string verse;
		private ScrVers versification;

		/// <summary>
		/// Parses a reference such as "GEN 1:1" in the English versification.
		/// </summary>
		/// <exception cref="VerseRefException">The text is not a reference.</exception>
		public VerseRef(string reference) : this(reference, ScrVers.English)
		{
		}

		/// <summary>
		/// Parses a reference such as "GEN 1:1", "MAT 5:3-10", "PSA 3:2,4" or "GEN 1:1a".
		/// </summary>
		/// <exception cref="VerseRefException">The text is not a reference.</exception>
		public VerseRef(string reference, ScrVers versification)
		{
			this.versification = versification;
			if (!TrySetFromText(reference))
				throw new VerseRefException("Invalid reference: " + reference);
		}

		/// <summary>
		/// Creates a copy of a reference.
		/// </summary>
		public VerseRef(VerseRef from)
		{
			this = from;
		}

		/// <summary>
		/// Creates a reference from a BBBCCCVVV number, in the English versification. A number out of
		/// range gives a reference that is not <see cref="Valid"/>.
		/// </summary>
		public VerseRef(int bbbcccvvv) : this(bbbcccvvv, ScrVers.English)
		{
		}

		/// <summary>
		/// Creates a reference from a BBBCCCVVV number (book * 1000000 + chapter * 1000 + verse). A
		/// number out of range gives a reference that is not <see cref="Valid"/>.
		/// </summary>
		public VerseRef(int bbbcccvvv, ScrVers versification)
		{
			this.versification = versification;
			SetVerse(bbbcccvvv, "");
		}

		/// <summary>
		/// Creates a reference from book, chapter and verse numbers, in the English versification.
		/// </summary>
		/// <exception cref="VerseRefException">The book, chapter or verse is out of range.</exception>
		public VerseRef(int bookNum, int chapterNum, int verseNum) : this(bookNum, chapterNum, verseNum, ScrVers.English)
		{
		}

		/// <summary>
		/// Creates a reference from book, chapter and verse numbers. A chapter or verse that is not
		/// in the versification gives a reference that is not <see cref="Valid"/>.
		/// </summary>
		/// <exception cref="VerseRefException">The book is not 1 to <see cref="Canon.LastBook"/>, or
		/// the chapter or verse is not 0 to 999.</exception>
		public VerseRef(int bookNum, int chapterNum, int verseNum, ScrVers versification)
		{
			if (bookNum < 1 || bookNum > Canon.LastBook || chapterNum < 0 || chapterNum > 999 ||
				verseNum < 0 || verseNum > 999)
			{
				throw new VerseRefException($"Reference out of range: book {bookNum}, chapter {chapterNum}, verse {verseNum}");
			}
			this.bookNum = bookNum;
			this.chapterNum = chapterNum;
			this.verseNum = verseNum;
			this.versification = versification;
		}

		/// <summary>
		/// Creates a reference from a book id and chapter and verse texts (the verse may be a bridge,
		/// a sequence or have a segment). Texts that can't be read give a reference that is not
		/// <see cref="Valid"/>.
		/// </summary>
		/// <exception cref="VerseRefException">The book id is unknown.</exception>
		public VerseRef(string book, string chapter, string verse, ScrVers versification)
		{
			this.versification = versification;
			Book = book;
			Chapter = chapter;
			Verse = verse;
		}

		#region Properties
		/// <summary>
		/// Gets or sets the book number.
		/// </summary>
		/// <exception cref="VerseRefException">Set to a number that is not a book.</exception>
		public int BookNum
		{
			get => bookNum;
			set
			{
				if (value < 1 || value > Canon.LastBook)
					throw new VerseRefException("Invalid book number: " + value);
				bookNum = value;
			}
		}

		/// <summary>
		/// Gets or sets the chapter number (-1 when the chapter text could not be read).
		/// </summary>
		/// <exception cref="VerseRefException">Set to a negative number.</exception>
		public int ChapterNum
		{
			get => chapterNum;
			set
			{
				if (value < 0)
					throw new VerseRefException("Invalid chapter number: " + value);
				chapterNum = value;
			}
		}

		/// <summary>
		/// Gets or sets the verse number: the first number of the verse text (-1 when it has none).
		/// Setting it replaces the verse text by the number.
		/// </summary>
		/// <exception cref="VerseRefException">Set to a negative number.</exception>
		public int VerseNum
		{
			get => verseNum;
			set
			{
				if (value < 0)
					throw new VerseRefException("Invalid verse number: " + value);
				verseNum = value;
				verse = null;
			}
		}

		/// <summary>
		/// Gets or sets the three-letter book id ("" when there is no book).
		/// </summary>
		/// <exception cref="VerseRefException">Set to an unknown id.</exception>
		public string Book
		{
			get => Canon.BookNumberToId(bookNum);
			set
			{
				int num = Canon.BookIdToNumber(value);
				if (num == 0)
					throw new VerseRefException("Invalid book: " + value);
				bookNum = num;
			}
		}

		/// <summary>
		/// Gets or sets the chapter as text. Text that is not a number sets the chapter number to -1.
		/// </summary>
		public string Chapter
		{
			get => chapterNum < 0 ? "" : chapterNum.ToString(CultureInfo.InvariantCulture);
			set => chapterNum = TryParseNumber(value?.Trim(), out int num) ? num : -1;
		}

		/// <summary>
		/// Gets or sets the verse text, for example "1", "3-10", "3,5" or "1a". Any text is kept; the
		/// verse number becomes its leading number (-1 when it has none).
		/// </summary>
		public string Verse
		{
			get => verse ?? (verseNum < 0 ? "" : verseNum.ToString(CultureInfo.InvariantCulture));
			set
			{
				string text = value?.Trim() ?? "";
				if (TryParseNumber(text, out int num))
				{
					verseNum = num;
					verse = null;
					return;
				}
				verse = text;
				int digits = LeadingDigits(text);
				verseNum = digits > 0 && digits <= 3 ? int.Parse(text.Substring(0, digits), CultureInfo.InvariantCulture) : -1;
			}
		}

		/// <summary>
		/// Gets or sets the versification.
		/// </summary>
		public ScrVers Versification
		{
			get => versification;
			set => versification = value;
		}

		/// <summary>
		/// Gets BBBCCCVVV: book * 1000000 + chapter * 1000 + verse number.
		/// </summary>
		public int BBBCCCVVV => GetBBBCCCVVV(bookNum, Math.Max(chapterNum, 0), Math.Max(verseNum, 0));

		/// <summary>
		/// Gets BBBCCC: book * 1000 + chapter.
		/// </summary>
		public int BBBCCC => bookNum * 1000 + Math.Max(chapterNum, 0);

		/// <summary>
		/// Gets the BBBCCCVVV as nine digits followed by the segment (for example "001001001a"),
		/// a text that sorts like the references.
		/// </summary>
		public string BBBCCCVVVS => BBBCCCVVV.ToString("D9", CultureInfo.InvariantCulture) + Segment();

		/// <summary>
		/// Gets whether this is the default (empty) reference.
		/// </summary>
		public bool IsDefault => bookNum == 0 && chapterNum == 0 && verseNum == 0 && verse == null && versification == null;

		/// <summary>
		/// Gets whether the verse text is a bridge or a sequence ("3-10", "3,5").
		/// </summary>
		public bool HasMultiple => verse != null && (verse.IndexOf('-') >= 0 || verse.IndexOf(',') >= 0);

		/// <summary>
		/// Gets the last chapter of the book in the versification (English when there is none).
		/// </summary>
		public int LastChapter => Vers.GetLastChapter(bookNum);

		/// <summary>
		/// Gets the last verse of the chapter in the versification (English when there is none).
		/// </summary>
		public int LastVerse => Vers.GetLastVerse(bookNum, chapterNum);

		/// <summary>
		/// Gets the reference as text, for example "GEN 1:1".
		/// </summary>
		public string Text => ToString();

		/// <summary>
		/// Gets whether the reference exists in its versification.
		/// </summary>
		public bool Valid => ValidStatus == ValidStatusType.Valid;

		/// <summary>
		/// Gets whether the reference exists in its versification, or why not.
		/// </summary>
		public ValidStatusType ValidStatus
		{
			get
			{
				if (versification == null)
					return ValidStatusType.UnknownVersification;
				if (bookNum < 1 || bookNum > Canon.LastBook || chapterNum < 0)
					return ValidStatusType.OutOfRange;
				var parts = ParseVerse(Verse);
				if (parts == null)
					return ValidStatusType.InvalidVerse;
				if (chapterNum == 0)
					return verseNum == 0 && !HasMultiple ? ValidStatusType.Valid : ValidStatusType.OutOfRange;
				if (chapterNum > versification.GetLastChapter(bookNum))
					return ValidStatusType.OutOfRange;
				int lastVerse = versification.GetLastVerse(bookNum, chapterNum);
				(int Num, string Seg) previous = (-1, "");
				foreach (var part in parts)
				{
					if (part.Last > lastVerse)
						return ValidStatusType.OutOfRange;
					if (!IsAfter((part.First, part.FirstSeg), previous) ||
						(part.Last != part.First || part.LastSeg != part.FirstSeg) && !IsAfter((part.Last, part.LastSeg), (part.First, part.FirstSeg)))
					{
						return ValidStatusType.InvalidVerse;
					}
					previous = (part.Last, part.LastSeg);
				}
				return ValidStatusType.Valid;
			}
		}

		private ScrVers Vers => versification ?? ScrVers.English;
		#endregion

		#region Static methods
		/// <summary>
		/// Gets book * 1000000 + chapter * 1000 + verse.
		/// </summary>
		public static int GetBBBCCCVVV(int bookNum, int chapterNum, int verseNum)
		{
			return bookNum * 1000000 + chapterNum * 1000 + verseNum;
		}

		/// <summary>
		/// Gets whether a verse text can be read: verse numbers (up to three digits) with optional
		/// segment letters, joined into bridges by '-' and into sequences by ',' ("1", "1a", "3-10",
		/// "3,5", "1b-3").
		/// </summary>
		public static bool IsVerseParseable(string verse)
		{
			return ParseVerse(verse) != null;
		}

		/// <summary>
		/// Gets whether a text is a reference such as "GEN 1:1".
		/// </summary>
		public static bool IsParseable(string reference)
		{
			return TryParse(reference, out _);
		}

		/// <summary>
		/// Parses a reference such as "GEN 1:1" in the English versification.
		/// </summary>
		/// <returns>False when the text is not a reference.</returns>
		public static bool TryParse(string reference, out VerseRef vref)
		{
			vref = default;
			vref.versification = ScrVers.English;
			if (vref.TrySetFromText(reference))
				return true;
			vref = default;
			return false;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Gets a copy of this reference.
		/// </summary>
		public VerseRef Clone()
		{
			return this;
		}

		/// <summary>
		/// Gets the segment letters of the (first) verse, for example "a" for "1a"; "" when none.
		/// </summary>
		public string Segment()
		{
			if (verse == null)
				return "";
			int start = LeadingDigits(verse);
			int end = start;
			while (end < verse.Length && char.IsLetter(verse[end]))
				end++;
			return verse.Substring(start, end - start);
		}

		/// <summary>
		/// Reduces the reference to its first verse number, dropping bridges, sequences and segments.
		/// </summary>
		public void Simplify()
		{
			verse = null;
		}

		/// <summary>
		/// Gets each verse of the reference. For "3-5" that is 3, 4 and 5, or only 3 and 5 when
		/// <paramref name="specifiedVersesOnly"/> is true; segments are kept ("1a-2b" gives "1a" and
		/// "2b"). A reference whose verse text can't be read gives itself.
		/// </summary>
		public IEnumerable<VerseRef> AllVerses(bool specifiedVersesOnly = false)
		{
			var parts = verse == null ? null : ParseVerse(verse);
			if (parts == null)
				return new[] { this };
			var verses = new List<VerseRef>();
			foreach (var part in parts)
			{
				verses.Add(WithVerse(part.First, part.FirstSeg));
				if (part.Last == part.First && part.LastSeg == part.FirstSeg)
					continue;
				if (!specifiedVersesOnly)
				{
					for (int num = part.First + 1; num < part.Last; num++)
						verses.Add(WithVerse(num, ""));
				}
				verses.Add(WithVerse(part.Last, part.LastSeg));
			}
			return verses;
		}

		/// <summary>
		/// Gets whether the reference lies in the range from <paramref name="start"/> to the last
		/// verse of <paramref name="end"/>: wholly when <paramref name="exact"/> is true, otherwise
		/// when any of its verses does.
		/// </summary>
		public bool InRange(VerseRef start, VerseRef end, bool exact)
		{
			var verses = AllVerses(true).ToList();
			int first = verses[0].BBBCCCVVV;
			int last = verses[verses.Count - 1].BBBCCCVVV;
			int rangeStart = start.BBBCCCVVV;
			int rangeEnd = end.AllVerses(true).Last().BBBCCCVVV;
			return exact ? first >= rangeStart && last <= rangeEnd : last >= rangeStart && first <= rangeEnd;
		}

		/// <summary>
		/// Changes the reference to another versification, mapping its verses (see
		/// <see cref="ChangeVersificationWithRanges"/>).
		/// </summary>
		public void ChangeVersification(ScrVers newVersification)
		{
			ChangeVersificationWithRanges(newVersification);
		}

		/// <summary>
		/// Changes the reference to another versification, mapping each verse of a bridge or
		/// sequence on its own and keeping the segments (for example MAL 4:1-6 in English is
		/// MAL 3:19-24 in Original). When either versification is null the numbers stay as they are.
		/// </summary>
		/// <returns>False when the verses mapped to different chapters; the reference is then only
		/// the first verse, mapped.</returns>
		public bool ChangeVersificationWithRanges(ScrVers newVersification)
		{
			ScrVers oldVersification = versification;
			versification = newVersification;
			if (oldVersification == null || newVersification == null || oldVersification == newVersification)
				return true;

			var parts = verse == null ? null : ParseVerse(verse);
			if (parts == null)
			{
				string segment = Segment();
				SetVerse(ScrVers.Map(BBBCCCVVV, oldVersification, newVersification), segment);
				return true;
			}

			var text = new StringBuilder();
			int firstMapped = 0;
			foreach (var part in parts)
			{
				int first = ScrVers.Map(GetBBBCCCVVV(bookNum, chapterNum, part.First), oldVersification, newVersification);
				int last = ScrVers.Map(GetBBBCCCVVV(bookNum, chapterNum, part.Last), oldVersification, newVersification);
				if (firstMapped == 0)
					firstMapped = first;
				if (first / 1000 != firstMapped / 1000 || last / 1000 != firstMapped / 1000)
				{
					SetVerse(firstMapped, parts[0].FirstSeg);
					return false;
				}
				if (text.Length > 0)
					text.Append(',');
				text.Append(first % 1000).Append(part.FirstSeg);
				if (part.Last != part.First || part.LastSeg != part.FirstSeg)
					text.Append('-').Append(last % 1000).Append(part.LastSeg);
			}
			SetVerse(firstMapped, "");
			Verse = text.ToString();
			return true;
		}

		/// <summary>
		/// Moves to the next verse, skipping excluded verses; past the end of a chapter to the next
		/// chapter, past the end of a book to the next book in <paramref name="present"/>.
		/// </summary>
		/// <param name="present">The books to move through; null for all.</param>
		/// <param name="includeVerseZero">True to stop at verse 0 (the start) of each chapter too.</param>
		/// <returns>False, leaving the reference as it is, when there is no next verse.</returns>
		public bool NextVerse(BookSet present = null, bool includeVerseZero = false)
		{
			ScrVers vers = Vers;
			int book = bookNum;
			int chapter = chapterNum;
			int num = HasMultiple ? AllVerses(true).Last().VerseNum : verseNum;
			int firstVerse = includeVerseZero ? 0 : 1;
			while (true)
			{
				num++;
				if (chapter < 1 || num > vers.GetLastVerse(book, chapter))
				{
					chapter++;
					num = firstVerse;
					if (chapter > vers.GetLastChapter(book))
					{
						book = NextBook(book, present);
						if (book == 0)
							return false;
						chapter = 1;
					}
				}
				if (num == 0 || num <= vers.GetLastVerse(book, chapter) && !vers.IsExcluded(GetBBBCCCVVV(book, chapter, num)))
					break;
			}
			SetVerse(GetBBBCCCVVV(book, chapter, num), "");
			return true;
		}

		/// <summary>
		/// Moves to the previous verse, skipping excluded verses; before verse 1 to the last verse of
		/// the previous chapter, before chapter 1 to the last verse of the previous book in
		/// <paramref name="present"/>.
		/// </summary>
		/// <param name="present">The books to move through; null for all.</param>
		/// <returns>False, leaving the reference as it is, when there is no previous verse.</returns>
		public bool PreviousVerse(BookSet present = null)
		{
			ScrVers vers = Vers;
			int book = bookNum;
			int chapter = chapterNum;
			int num = HasMultiple ? AllVerses(true).First().VerseNum : verseNum;
			while (true)
			{
				num--;
				if (num < 1)
				{
					chapter--;
					if (chapter < 1)
					{
						book = PreviousBook(book, present);
						if (book == 0)
							return false;
						chapter = vers.GetLastChapter(book);
					}
					num = vers.GetLastVerse(book, chapter) + 1;
					continue;
				}
				if (!vers.IsExcluded(GetBBBCCCVVV(book, chapter, num)))
					break;
			}
			SetVerse(GetBBBCCCVVV(book, chapter, num), "");
			return true;
		}

		/// <summary>
		/// Moves to the first verse of the next chapter, or of the next book in
		/// <paramref name="present"/> after the last chapter.
		/// </summary>
		/// <param name="present">The books to move through; null for all.</param>
		/// <returns>False, leaving the reference as it is, when there is no next chapter.</returns>
		public bool NextChapter(BookSet present = null)
		{
			int book = bookNum;
			int chapter = chapterNum + 1;
			if (chapter > Vers.GetLastChapter(book))
			{
				book = NextBook(book, present);
				if (book == 0)
					return false;
				chapter = 1;
			}
			SetVerse(GetBBBCCCVVV(book, chapter, 1), "");
			return true;
		}

		/// <summary>
		/// Moves to the last verse of the previous chapter, or of the previous book in
		/// <paramref name="present"/> before chapter 1.
		/// </summary>
		/// <param name="present">The books to move through; null for all.</param>
		/// <returns>False, leaving the reference as it is, when there is no previous chapter.</returns>
		public bool PreviousChapter(BookSet present = null)
		{
			int book = bookNum;
			int chapter = chapterNum - 1;
			if (chapter < 1)
			{
				book = PreviousBook(book, present);
				if (book == 0)
					return false;
				chapter = Vers.GetLastChapter(book);
			}
			SetVerse(GetBBBCCCVVV(book, chapter, Vers.GetLastVerse(book, chapter)), "");
			return true;
		}

		/// <summary>
		/// Moves to the first verse of the next book in <paramref name="present"/>.
		/// </summary>
		/// <param name="present">The books to move through; null for all.</param>
		/// <returns>False, leaving the reference as it is, when there is no next book.</returns>
		public bool NextBook(BookSet present = null)
		{
			int book = NextBook(bookNum, present);
			if (book == 0)
				return false;
			SetVerse(GetBBBCCCVVV(book, 1, 1), "");
			return true;
		}

		/// <summary>
		/// Moves to the last verse of the previous book in <paramref name="present"/>.
		/// </summary>
		/// <param name="present">The books to move through; null for all.</param>
		/// <returns>False, leaving the reference as it is, when there is no previous book.</returns>
		public bool PreviousBook(BookSet present = null)
		{
			int book = PreviousBook(bookNum, present);
			if (book == 0)
				return false;
			int chapter = Vers.GetLastChapter(book);
			SetVerse(GetBBBCCCVVV(book, chapter, Vers.GetLastVerse(book, chapter)), "");
			return true;
		}
		#endregion

		#region Comparison and text
		/// <summary>
		/// Compares by book, chapter and verse number, then, when both have a bridge, sequence or
		/// segment, by verse text ("1a" before "1b"); a verse without them is neither before nor
		/// after one with them that starts at its number ("1" and "1a", "4" and "4-5").
		/// The versification is not compared.
		/// </summary>
		public int CompareTo(VerseRef other)
		{
			int result = BBBCCCVVV.CompareTo(other.BBBCCCVVV);
			return result != 0 || verse == null || other.verse == null ? result : string.CompareOrdinal(verse, other.verse);
		}

		/// <summary>
		/// Compares with another <see cref="VerseRef"/>.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			if (obj is VerseRef other)
				return CompareTo(other);
			throw new ArgumentException("Not a VerseRef", nameof(obj));
		}

		/// <summary>
		/// Gets whether the other reference has the same book, chapter, verse text and versification.
		/// </summary>
		public bool Equals(VerseRef other)
		{
			return bookNum == other.bookNum && chapterNum == other.chapterNum && verseNum == other.verseNum &&
				verse == other.verse && versification == other.versification;
		}

		/// <summary>
		/// Gets whether the other object is an equal <see cref="VerseRef"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj is VerseRef other && Equals(other);
		}

		/// <summary>
		/// Gets a hash code of the book, chapter and verse.
		/// </summary>
		public override int GetHashCode()
		{
			return HashCode.Combine(bookNum, chapterNum, verseNum, verse);
		}

		/// <summary>
		/// Gets the reference as text, for example "GEN 1:1" or "MAT 5:3-10".
		/// </summary>
		public override string ToString()
		{
			return Book + " " + Chapter + ":" + Verse;
		}

		/// <summary>Equality (see <see cref="Equals(VerseRef)"/>).</summary>
		public static bool operator ==(VerseRef a, VerseRef b) => a.Equals(b);

		/// <summary>Inequality (see <see cref="Equals(VerseRef)"/>).</summary>
		public static bool operator !=(VerseRef a, VerseRef b) => !a.Equals(b);

		/// <summary>Order (see <see cref="CompareTo(VerseRef)"/>).</summary>
		public static bool operator <(VerseRef a, VerseRef b) => a.CompareTo(b) < 0;

		/// <summary>Order (see <see cref="CompareTo(VerseRef)"/>).</summary>
		public static bool operator <=(VerseRef a, VerseRef b) => a.CompareTo(b) <= 0;

		/// <summary>Order (see <see cref="CompareTo(VerseRef)"/>).</summary>
		public static bool operator >(VerseRef a, VerseRef b) => a.CompareTo(b) > 0;

		/// <summary>Order (see <see cref="CompareTo(VerseRef)"/>).</summary>
		public static bool operator >=(VerseRef a, VerseRef b) => a.CompareTo(b) >= 0;
		#endregion

		#region Private helpers
		/// <summary>
		/// Reads "BOOK chapter:verse"; returns false, leaving this unchanged, when it can't.
		/// </summary>
		private bool TrySetFromText(string text)
		{
			text = text?.Trim();
			int space = text?.IndexOf(' ') ?? -1;
			if (space < 0)
				return false;
			int book = Canon.BookIdToNumber(text.Substring(0, space));
			string rest = text.Substring(space + 1).Trim();
			int colon = rest.IndexOf(':');
			if (book == 0 || colon < 0 || !TryParseNumber(rest.Substring(0, colon), out int chapter) ||
				!IsVerseParseable(rest.Substring(colon + 1)))
			{
				return false;
			}
			bookNum = book;
			chapterNum = chapter;
			Verse = rest.Substring(colon + 1);
			return true;
		}

		/// <summary>
		/// Sets book, chapter and verse from a BBBCCCVVV, with a segment.
		/// </summary>
		private void SetVerse(int bbbcccvvv, string segment)
		{
			bookNum = bbbcccvvv / 1000000;
			chapterNum = bbbcccvvv / 1000 % 1000;
			verseNum = bbbcccvvv % 1000;
			verse = string.IsNullOrEmpty(segment) ? null : verseNum.ToString(CultureInfo.InvariantCulture) + segment;
		}

		private VerseRef WithVerse(int num, string segment)
		{
			VerseRef vref = this;
			vref.verseNum = num;
			vref.verse = segment == "" ? null : num.ToString(CultureInfo.InvariantCulture) + segment;
			return vref;
		}

		private static int NextBook(int book, BookSet present)
		{
			for (int next = book + 1; next <= Canon.LastBook; next++)
			{
				if (present == null || present.IsSelected(next))
					return next;
			}
			return 0;
		}

		private static int PreviousBook(int book, BookSet present)
		{
			for (int previous = Math.Min(book, Canon.LastBook + 1) - 1; previous >= 1; previous--)
			{
				if (present == null || present.IsSelected(previous))
					return previous;
			}
			return 0;
		}

		/// <summary>
		/// Gets whether verse (num, segment) comes after the other one.
		/// </summary>
		private static bool IsAfter((int Num, string Seg) verse, (int Num, string Seg) other)
		{
			return verse.Num > other.Num || verse.Num == other.Num && string.CompareOrdinal(verse.Seg, other.Seg) > 0;
		}

		/// <summary>
		/// Splits verse text into parts: each a verse or a bridge, with the segments of its ends.
		/// Null when the text can't be read.
		/// </summary>
		private static List<(int First, string FirstSeg, int Last, string LastSeg)> ParseVerse(string text)
		{
			if (string.IsNullOrEmpty(text))
				return null;
			var parts = new List<(int, string, int, string)>();
			foreach (string part in text.Split(','))
			{
				string[] ends = part.Split('-');
				if (ends.Length > 2 || !TryParseVerseNumber(ends[0], out int first, out string firstSeg))
					return null;
				int last = first;
				string lastSeg = firstSeg;
				if (ends.Length == 2 && !TryParseVerseNumber(ends[1], out last, out lastSeg))
					return null;
				parts.Add((first, firstSeg, last, lastSeg));
			}
			return parts;
		}

		/// <summary>
		/// Reads a verse number of up to three digits followed by optional segment letters.
		/// </summary>
		private static bool TryParseVerseNumber(string text, out int num, out string segment)
		{
			num = 0;
			segment = "";
			int digits = LeadingDigits(text);
			if (digits == 0 || digits > 3)
				return false;
			for (int i = digits; i < text.Length; i++)
			{
				if (!char.IsLetter(text[i]))
					return false;
			}
			num = int.Parse(text.Substring(0, digits), CultureInfo.InvariantCulture);
			segment = text.Substring(digits);
			return true;
		}

		/// <summary>
		/// Reads a number of one to three digits.
		/// </summary>
		private static bool TryParseNumber(string text, out int num)
		{
			num = 0;
			return !string.IsNullOrEmpty(text) && text.Length <= 3 && LeadingDigits(text) == text.Length &&
				int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out num);
		}

		private static int LeadingDigits(string text)
		{
			int count = 0;
			while (count < text.Length && text[count] >= '0' && text[count] <= '9')
				count++;
			return count;
		}
		#endregion
	}
}
