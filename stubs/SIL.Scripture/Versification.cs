// Stand-in for the SIL.Scripture library (Versification), written from what the callers in 001/002 use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SIL.Scripture
{
	/// <summary>
	/// The facts of one versification: the last verse of each chapter of each book, the verses it
	/// excludes, and how its verses map to the Original versification. <see cref="ScrVers"/> is the
	/// public face of it; the shared instances are kept by <see cref="Table"/>.
	/// </summary>
	public sealed partial class Versification
	{
		private const int PsalmsBookNum = 19;

		private readonly Dictionary<int, int[]> lastVerses = new Dictionary<int, int[]>();
		private readonly Dictionary<int, int> toOriginal = new Dictionary<int, int>();
		private readonly Dictionary<int, int> fromOriginal = new Dictionary<int, int>();
		private readonly HashSet<int> excluded = new HashSet<int>();

		/// <summary>
		/// Creates a versification, starting as a copy of the base versification when one is given.
		/// </summary>
		internal Versification(string name, ScrVersType type, Versification baseVersification)
		{
			Name = name;
			Type = type;
			BaseVersification = baseVersification;
			if (baseVersification == null)
				return;
			foreach (var pair in baseVersification.lastVerses)
				lastVerses[pair.Key] = (int[])pair.Value.Clone();
			foreach (var pair in baseVersification.toOriginal)
				toOriginal[pair.Key] = pair.Value;
			foreach (var pair in baseVersification.fromOriginal)
				fromOriginal[pair.Key] = pair.Value;
			excluded.UnionWith(baseVersification.excluded);
		}

		internal string Name { get; }

		internal ScrVersType Type { get; }

		/// <summary>The versification this one customizes, or null.</summary>
		internal Versification BaseVersification { get; }

		/// <summary>
		/// Gets the last chapter of a book. A known book without data counts as one chapter.
		/// </summary>
		internal int GetLastChapter(int bookNum)
		{
			if (lastVerses.TryGetValue(bookNum, out int[] chapters))
				return chapters.Length;
			return bookNum >= 1 && bookNum <= Canon.LastBook ? 1 : 0;
		}

		/// <summary>
		/// Gets the last verse of a chapter, or 0 when the chapter is not in the book. A known book
		/// without data counts as one chapter of one verse.
		/// </summary>
		internal int GetLastVerse(int bookNum, int chapterNum)
		{
			if (lastVerses.TryGetValue(bookNum, out int[] chapters))
				return chapterNum >= 1 && chapterNum <= chapters.Length ? chapters[chapterNum - 1] : 0;
			return chapterNum == 1 && bookNum >= 1 && bookNum <= Canon.LastBook ? 1 : 0;
		}

		internal bool IsExcluded(int bbbcccvvv) => excluded.Contains(bbbcccvvv);

		/// <summary>Maps a BBBCCCVVV of this versification to the Original versification.</summary>
		internal int ToOriginal(int bbbcccvvv) => toOriginal.TryGetValue(bbbcccvvv, out int org) ? org : bbbcccvvv;

		/// <summary>Maps a BBBCCCVVV of the Original versification to this versification.</summary>
		internal int FromOriginal(int bbbcccvvv) => fromOriginal.TryGetValue(bbbcccvvv, out int mine) ? mine : bbbcccvvv;

		/// <summary>
		/// Applies the lines of a .vrs text:
		/// "GEN 1:31 2:25 ..." sets the last verse of each chapter of a book (a bare number instead of
		/// "c:v" is the next chapter), "GEN 31:55 = GEN 32:1" or "GEN 32:1-32 = GEN 32:2-33" maps verses
		/// of this versification to the Original one (a leading "&amp;" is allowed), "-GEN 1:5" excludes
		/// a verse (or range), and "#" starts a comment. Other lines (such as "*" segment lines) are
		/// ignored.
		/// </summary>
		/// <exception cref="FormatException">A line can't be read.</exception>
		internal void Parse(string vrsText)
		{
			foreach (string rawLine in vrsText.Split('\n'))
			{
				string line = rawLine;
				int comment = line.IndexOf('#');
				if (comment >= 0)
					line = line.Substring(0, comment);
				line = line.Trim();
				if (line.Length == 0 || line[0] == '*')
					continue;
				if (!TryParseLine(line))
					throw new FormatException("Invalid line in versification " + Name + ": " + rawLine.Trim());
			}
		}

		/// <summary>
		/// Maps the psalms whose headings the Original versification counts as verses: where a psalm
		/// has fewer verses here than in Original, verse v here is verse v + the difference there.
		/// </summary>
		internal void AddPsalmHeadingMappings(Versification original)
		{
			for (int psalm = 1; psalm <= original.GetLastChapter(PsalmsBookNum); psalm++)
			{
				int mine = GetLastVerse(PsalmsBookNum, psalm);
				int difference = original.GetLastVerse(PsalmsBookNum, psalm) - mine;
				if (mine <= 0 || difference <= 0)
					continue;
				for (int verse = 1; verse <= mine; verse++)
					AddMapping(VerseRef.GetBBBCCCVVV(PsalmsBookNum, psalm, verse),
						VerseRef.GetBBBCCCVVV(PsalmsBookNum, psalm, verse + difference));
			}
		}

		private bool TryParseLine(string line)
		{
			if (line[0] == '-')
			{
				if (!TryParseRange(line.Substring(1).Trim(), out int first, out int count))
					return false;
				for (int i = 0; i < count; i++)
					excluded.Add(first + i);
				return true;
			}

			int equals = line.IndexOf('=');
			if (equals >= 0)
			{
				if (!TryParseRange(line.Substring(0, equals).TrimStart('&').Trim(), out int first, out int count) ||
					!TryParseRange(line.Substring(equals + 1).TrimStart('&').Trim(), out int orgFirst, out int orgCount) ||
					count != orgCount)
				{
					return false;
				}
				for (int i = 0; i < count; i++)
					AddMapping(first + i, orgFirst + i);
				return true;
			}

			string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			int bookNum = Canon.BookIdToNumber(parts[0]);
			if (bookNum == 0)
				return false;
			var counts = new List<int>();
			foreach (string part in parts.Skip(1))
			{
				int colon = part.IndexOf(':');
				int chapter = counts.Count + 1;
				if (colon >= 0 && !TryParseNumber(part.Substring(0, colon), out chapter) || chapter < 1)
					return false;
				if (!TryParseNumber(colon >= 0 ? part.Substring(colon + 1) : part, out int lastVerse))
					return false;
				while (counts.Count < chapter)
					counts.Add(0);
				counts[chapter - 1] = lastVerse;
			}
			lastVerses[bookNum] = counts.ToArray();
			return true;
		}

		private void AddMapping(int bbbcccvvv, int orgBBBCCCVVV)
		{
			toOriginal[bbbcccvvv] = orgBBBCCCVVV;
			fromOriginal[orgBBBCCCVVV] = bbbcccvvv;
		}

		/// <summary>
		/// Reads "GEN 1:5" or "GEN 1:5-7" as the BBBCCCVVV of the first verse and the number of verses.
		/// </summary>
		private static bool TryParseRange(string text, out int first, out int count)
		{
			first = count = 0;
			int space = text.IndexOf(' ');
			int colon = text.IndexOf(':');
			if (space < 0 || colon < space)
				return false;
			int bookNum = Canon.BookIdToNumber(text.Substring(0, space));
			if (bookNum == 0 || !TryParseNumber(text.Substring(space + 1, colon - space - 1).Trim(), out int chapter))
				return false;
			string[] verses = text.Substring(colon + 1).Split('-');
			if (verses.Length > 2 || !TryParseNumber(verses[0], out int firstVerse))
				return false;
			int lastVerse = firstVerse;
			if (verses.Length == 2 && (!TryParseNumber(verses[1], out lastVerse) || lastVerse < firstVerse))
				return false;
			first = VerseRef.GetBBBCCCVVV(bookNum, chapter, firstVerse);
			count = lastVerse - firstVerse + 1;
			return true;
		}

		private static bool TryParseNumber(string text, out int number)
		{
			return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number <= 999;
		}
	}
}
