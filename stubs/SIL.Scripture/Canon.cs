// Stand-in for the SIL.Scripture library (Canon), written from what the callers in 001/002 use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SIL.Scripture
{
	/// <summary>
	/// The books of the canon: three-letter ids, numbers (GEN = 1 ... REV = 66, then the
	/// deuterocanon, extra material and later books in the standard USFM order) and English names.
	/// </summary>
	public static class Canon
	{
		private static readonly string[] bookIds = (
			"GEN EXO LEV NUM DEU JOS JDG RUT 1SA 2SA 1KI 2KI 1CH 2CH EZR NEH EST JOB PSA PRO ECC SNG ISA JER LAM EZK DAN " +
			"HOS JOL AMO OBA JON MIC NAM HAB ZEP HAG ZEC MAL " +
			"MAT MRK LUK JHN ACT ROM 1CO 2CO GAL EPH PHP COL 1TH 2TH 1TI 2TI TIT PHM HEB JAS 1PE 2PE 1JN 2JN 3JN JUD REV " +
			"TOB JDT ESG WIS SIR BAR LJE S3Y SUS BEL 1MA 2MA 3MA 4MA 1ES 2ES MAN PS2 ODA PSS JSA JDB TBS SST DNT BLT " +
			"XXA XXB XXC XXD XXE XXF XXG FRT BAK OTH 3ES EZA 5EZ 6EZ INT CNC GLO TDX NDX DAG PS3 2BA LBA JUB ENO " +
			"1MQ 2MQ 3MQ REP 4BA LAO").Split(' ');

		private static readonly string[] englishNames = (
			"Genesis|Exodus|Leviticus|Numbers|Deuteronomy|Joshua|Judges|Ruth|1 Samuel|2 Samuel|1 Kings|2 Kings|" +
			"1 Chronicles|2 Chronicles|Ezra|Nehemiah|Esther (Hebrew)|Job|Psalms|Proverbs|Ecclesiastes|Song of Songs|" +
			"Isaiah|Jeremiah|Lamentations|Ezekiel|Daniel (Hebrew)|Hosea|Joel|Amos|Obadiah|Jonah|Micah|Nahum|Habakkuk|" +
			"Zephaniah|Haggai|Zechariah|Malachi|" +
			"Matthew|Mark|Luke|John|Acts|Romans|1 Corinthians|2 Corinthians|Galatians|Ephesians|Philippians|Colossians|" +
			"1 Thessalonians|2 Thessalonians|1 Timothy|2 Timothy|Titus|Philemon|Hebrews|James|1 Peter|2 Peter|1 John|" +
			"2 John|3 John|Jude|Revelation|" +
			"Tobit|Judith|Esther (Greek)|Wisdom of Solomon|Sirach|Baruch|Letter of Jeremiah|Song of the Three Young Men|" +
			"Susanna|Bel and the Dragon|1 Maccabees|2 Maccabees|3 Maccabees|4 Maccabees|1 Esdras (Greek)|2 Esdras (Latin)|" +
			"Prayer of Manasseh|Psalm 151|Odes|Psalms of Solomon|Joshua A (obsolete)|Judges B (obsolete)|Tobit S (obsolete)|" +
			"Susanna Th (obsolete)|Daniel Th (obsolete)|Bel Th (obsolete)|" +
			"Extra A|Extra B|Extra C|Extra D|Extra E|Extra F|Extra G|Front Matter|Back Matter|Other Matter|" +
			"3 Ezra (obsolete)|Apocalypse of Ezra|5 Ezra|6 Ezra|Introduction|Concordance|Glossary|Topical Index|" +
			"Names Index|Daniel (Greek)|Psalms 152-155|2 Baruch|Letter of Baruch|Jubilees|Enoch|1 Meqabyan|2 Meqabyan|" +
			"3 Meqabyan|Reproof|4 Baruch|Laodiceans").Split('|');

		private static readonly string[] nonCanonicalIds =
			{ "XXA", "XXB", "XXC", "XXD", "XXE", "XXF", "XXG", "FRT", "BAK", "OTH", "INT", "CNC", "GLO", "TDX", "NDX" };

		private static readonly Dictionary<string, int> numbersById = bookIds
			.Select((id, i) => new { id, num = i + 1 })
			.ToDictionary(x => x.id, x => x.num);

		private static readonly Dictionary<string, int> numbersByIdIgnoringCase =
			new Dictionary<string, int>(numbersById, StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Gets the number of the last book (the books are numbered 1 to LastBook).
		/// </summary>
		public static int LastBook => bookIds.Length;

		/// <summary>
		/// Gets the ids of all the books, in book number order.
		/// </summary>
		public static IEnumerable<string> AllBookIds => bookIds;

		/// <summary>
		/// Gets the numbers of all the books (1 to LastBook).
		/// </summary>
		public static IEnumerable<int> AllBookNumbers => Enumerable.Range(1, bookIds.Length);

		/// <summary>
		/// Gets the ids of the books that hold no Scripture text (extra material, front and back
		/// matter, introduction, concordance, glossary and indexes).
		/// </summary>
		public static IEnumerable<string> NonCanonicalIds => nonCanonicalIds;

		/// <summary>
		/// Gets the three-letter id of a book number (for example 1 gives "GEN"), or "" when the
		/// number is not a book.
		/// </summary>
		public static string BookNumberToId(int number)
		{
			return number >= 1 && number <= bookIds.Length ? bookIds[number - 1] : "";
		}

		/// <summary>
		/// Gets the number of a three-letter book id (for example "GEN" gives 1), or 0 when the id
		/// is not a book.
		/// </summary>
		/// <param name="id">The book id.</param>
		/// <param name="ignoreCase">True to accept the id in any case ("gen"), false to accept only
		/// the upper-case form.</param>
		public static int BookIdToNumber(string id, bool ignoreCase = true)
		{
			if (id == null)
				return 0;
			return (ignoreCase ? numbersByIdIgnoringCase : numbersById).TryGetValue(id, out int num) ? num : 0;
		}

		/// <summary>
		/// Gets the English name of a book (for example "GEN" gives "Genesis"), or "" when the id
		/// is not a book.
		/// </summary>
		public static string BookIdToEnglishName(string id)
		{
			int num = BookIdToNumber(id);
			return num == 0 ? "" : englishNames[num - 1];
		}

		/// <summary>
		/// Gets whether a book number is a book of Scripture text, that is a known book that is not
		/// one of the <see cref="NonCanonicalIds"/>.
		/// </summary>
		public static bool IsCanonical(int bookNum)
		{
			string id = BookNumberToId(bookNum);
			return id != "" && Array.IndexOf(nonCanonicalIds, id) < 0;
		}

		/// <summary>
		/// Gets whether a book id is one of the 39 Old Testament books (GEN to MAL).
		/// </summary>
		public static bool IsBookOT(string id)
		{
			int num = BookIdToNumber(id);
			return num >= 1 && num <= 39;
		}

		/// <summary>
		/// Gets whether a book id is one of the 27 New Testament books (MAT to REV).
		/// </summary>
		public static bool IsBookNT(string id)
		{
			int num = BookIdToNumber(id);
			return num >= 40 && num <= 66;
		}
	}
}
