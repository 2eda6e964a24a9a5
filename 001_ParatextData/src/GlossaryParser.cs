using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using SIL.Scripture;
using System.Linq;
using PtxUtils;
using UnicodeHelper;

namespace Paratext.Data
{
	/// ----------------------------------------------------------------------------
	/// <summary>
	/// A class for parsing a Paratext glossary and comparing glossary entries
	/// according to the Paratext glossary sorting and comparison algorithm.
	/// </summary>
	/// ----------------------------------------------------------------------------
	public class GlossaryParser
	{
		#region Data members
		/// <summary>
		/// The greedy .* runs from the first \k to the last \k* on the line, then takes at most one
		/// whitespace character.
		/// </summary>
		public static readonly Regex regExFindKeyWord = new Regex(@"\\k.*\\k\*\s?", RegexOptions.Compiled);
		/// <summary>
		/// putting an entry in the glossary with a name of () will put it at the beginning
		/// </summary>
		public const string specialSortKey = "()";

		/// <summary>
		/// ScrText where the Glossary is stored.
		/// </summary>
		private readonly ScrText scrText;

		/// <summary>
		/// maps the key words of glossary entries to their actual parsed glossary entries
		/// </summary>
		protected readonly SortedDictionary<string, GlossaryEntry> glossaryMap;

		/// <summary>
		/// Book number of the glossary book.
		/// </summary>
		private static readonly int gloBookNum = Canon.BookIdToNumber("GLO", true);
		#endregion

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Parses the tokenized glossary book of a project.
		/// </summary>
		/// <param name="scrText">The scripture project where the glossary book is stored.</param>
		/// ------------------------------------------------------------------------------------
		public GlossaryParser(ScrText scrText)
			: this(scrText, scrText.Parser.GetUsfmTokens(gloBookNum))
		{
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Parses the tokenized glossary book of a project.
		/// </summary>
		/// <param name="scrText">The scripture project where the glossary book is stored.</param>
		/// <param name="tokens">USFM tokens</param>
		/// ------------------------------------------------------------------------------------
		protected GlossaryParser(ScrText scrText, List<UsfmToken> tokens)
		{
			this.scrText = scrText;

			// Do this the best we can regardless of NumHeadwordIndices.
			var stringCmp = new CompareGlossaryEntries(scrText,
				CompareGlossaryEntries.SortOptions.IgnoreTrailingPunctuation);
			// An empty token list still gets a map with the same comparer. Keys that differ only
			// in trailing punctuation are one key, so "faith." and "faith" share an entry.
			glossaryMap = tokens.Count > 0 ? GetExistingGlossaryMap(scrText, tokens, stringCmp) :
				new SortedDictionary<string, GlossaryEntry>(stringCmp);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets an enumerable object of all keywords in an enumerable object of glossary
		/// entries.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public IEnumerable<string> AllKeywords
		{
			// This skips the "()" header entry and yields each entry's stored Keyword in its
			// original case, not the lowered map key. Order follows the comparer.
			get { return glossaryMap.Keys.Where(key => key != specialSortKey).Select(key => glossaryMap[key].Keyword); }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Adds or modifies the given USFM text to the glossary.
		/// </summary>
		/// <param name="keyword">The keyword for the glossary entry.</param>
		/// <param name="definition">The definition.</param>
		/// ------------------------------------------------------------------------------------
		public void AddOrReplaceEntry(string keyword, string definition)
		{
			var paraUsfms = new List<string>();
			// The paragraph is built in the shape that parsed entries have. For example, "grace"
			// and "gift" give "\p \k grace\k* gift ", so GetDefinition's regex finds the keyword,
			// and the trailing space matches what AddEntry ensures.
			paraUsfms.Add(string.Format(@"\p \k {0}\k* {1} ", keyword, definition));
			// The map key is lowercased but Keyword keeps its case. An existing entry is replaced
			// whole, including all of its later paragraphs.
			glossaryMap[scrText.CharacterCategorizer.ToLower(keyword)] = new GlossaryEntry(keyword, paraUsfms);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
        /// Removes a glossary entry from the glossary map, if there is one there.
		/// </summary>
		/// <param name="keyword">The keyword for the glossary entry to remove.</param>
		/// ------------------------------------------------------------------------------------
		public void RemoveEntry(string keyword)
		{
			// A missing keyword is a no-op.
			glossaryMap.Remove(scrText.CharacterCategorizer.ToLower(keyword));
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Check if the keyword exists as a key in any entry.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public bool HasKeyword(string keyword)
		{
			// Find the corresponding entry
			keyword = scrText.CharacterCategorizer.ToLower(keyword);
			GlossaryEntry entry;
			// Only presence matters. Lookup goes through the comparer, so trailing punctuation on
			// the keyword is ignored too.
			return glossaryMap.TryGetValue(keyword, out entry);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Given a glossary entry keyword, return the definition from that entry.
		/// </summary>
		/// <param name="keyword">Keyword for which glossary entry is desired</param>
		/// <returns>The glossary entry's USFM definition (starting after the keyword and its
		/// ending keyword endmarker)</returns>
		/// ------------------------------------------------------------------------------------
		public string GetDefinition(string keyword)
		{
			// Find the corresponding entry
			keyword = scrText.CharacterCategorizer.ToLower(keyword);
			GlossaryEntry entry;
			if (glossaryMap.TryGetValue(keyword, out entry))
			{
				// Find the definition within the first paragraph of the entry
				Match m = regExFindKeyWord.Match(entry.EntryParaUsfm[0]);
				// An entry whose first paragraph has no \k...\k* (such as the "()" header) yields
				// "" even though it exists.
				if (m.Success)
				{
					var defnBuilder = new StringBuilder();
					// Later paragraphs are appended unchanged, keeping their own \p markers. Each
					// one ends in whitespace, so words do not run together.
					defnBuilder.Append(entry.EntryParaUsfm[0].Substring(m.Index + m.Length).TrimStart());
					for (int i = 1; i < entry.EntryParaUsfm.Count; i++)
						defnBuilder.Append(entry.EntryParaUsfm[i]);
					return defnBuilder.ToString();
				}
			}
			return "";
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Given a glossary entry keyword, return the formatted definition (trimmed end) from that entry.
		/// </summary>
		/// <param name="keyword">Keyword for which glossary entry is desired</param>
		/// <returns>The glossary entry's definition (starting after the keyword and it's
		/// ending keyword endmarker), with paragraph markers removed, and a linefeed inserted after each.
		/// </returns>
		/// ------------------------------------------------------------------------------------
		public string GetFormattedDefinition(string keyword)
		{
			// Find the corresponding entry
			keyword = scrText.CharacterCategorizer.ToLower(keyword);
			GlossaryEntry entry;
			if (glossaryMap.TryGetValue(keyword, out entry))
			{
				// find the definition within the first paragraph of the entry
				Match m = regExFindKeyWord.Match(entry.EntryParaUsfm[0]);
				if (m.Success)
				{
					var defnBuilder = new StringBuilder();
					defnBuilder.Append(entry.EntryParaUsfm[0].Substring(m.Index + m.Length).TrimStart());
					for (int i = 1; i < entry.EntryParaUsfm.Count; i++)
						defnBuilder.AppendLine().Append(entry.EntryParaUsfm[i].Replace(@"\p ", ""));
					return defnBuilder.ToString();
				}
			}
			return "";
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Saves the glossary parsed by this object back to the glossary text.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public void Save()
		{
			var bldr = new StringBuilder();
			bldr.Length = 0;

			// Since the \id line is skipped when reading in the glossary, we much add it here.
			if (!glossaryMap.ContainsKey(specialSortKey))
				bldr.Append(@"\id GLO").Append(Environment.NewLine);

			// Entries are written in comparer order, so the "()" header comes first and the rest
			// are re-sorted by the collator.
			foreach (var glossary in glossaryMap.Values.SelectMany(entry => entry.EntryParaUsfm))
				bldr.Append(glossary).Append(Environment.NewLine);

			// The whole glossary book is replaced in one call.
			scrText.PutText(gloBookNum, 0, false, bldr.ToString(), null);
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets an enumerable list of sorted glossary entries.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		private static SortedDictionary<string, GlossaryEntry> GetExistingGlossaryMap(ScrText scrText,
			List<UsfmToken> tokens, IComparer<string> glossarySorter)
		{
			var existingGlossaryList = new SortedDictionary<string, GlossaryEntry>(glossarySorter);
			// Text before the first keyword collects under "()", which always sorts first, so
			// headers stay at the top on save.
			var curGlossaryKey = specialSortKey;
			bool isKeyword = false;
			bool headersOrIntroKeywordsExist = false;
			var catzr = scrText.CharacterCategorizer;

			var stylesheet = scrText.ScrStylesheet(gloBookNum);
			StringBuilder entryBldr = new StringBuilder();
			for (int i = 0; i < tokens.Count; i++)
			{
				var tok = tokens[i];
				// This is null at the last token, so the look-ahead checks treat the end of the
				// book as "no keyword follows".
				var nextTok = (i < tokens.Count - 1 ? tokens[i + 1] : null);

				if (isKeyword)
				{
					// The token after a \k marker is the keyword text. Empty text falls back to
					// "()", merging into the header entry.
					curGlossaryKey = string.IsNullOrEmpty(tok.Text) ? specialSortKey : tok.Text;
					isKeyword = false;
				}

				// This checks for paragraph markers that might be in the middle of an entry.
				// We want to treat them as part of the existing entry so they don't create
				// duplicate entries.
				// A paragraph takes up only one token, the \p (as I understand tokens).
				// Any entry containing a \p should end in a valid paragraph that ends,
				// not with space(s) followed by a paragraph marker, but with the space
				// and paragraph marker on the line above.
				if (!string.IsNullOrEmpty(tok.Marker) && tok.Type == UsfmTokenType.Paragraph &&
					stylesheet.GetTag(tok.Marker).TextType != ScrTextType.scSection &&
					(nextTok == null || !IsKeyWordStart(nextTok)))
				{
					// A non-heading paragraph not followed by \k closes the current paragraph
					// under the same key. This keeps a multi-paragraph entry as one entry.
					AddEntry(catzr, curGlossaryKey, entryBldr, existingGlossaryList);
				}
				else if (!headersOrIntroKeywordsExist && !string.IsNullOrEmpty(tok.Marker) && (stylesheet.GetTag(tok.Marker).TextType == ScrTextType.scSection ||
					(nextTok != null && IsKeyWordStart(nextTok))))
				{
					// A heading, or a marker directly before \k, ends the previous entry. The
					// buffer now holds the start of the next one.
					AddEntry(catzr, curGlossaryKey, entryBldr, existingGlossaryList);
					// This key is provisional. If a keyword follows, line 227 overwrites it; a
					// heading with no keyword stays under "()".
					curGlossaryKey = GlossaryParser.specialSortKey;
					// While set, the next \k does not flush, so the buffered \p or heading stays
					// with its keyword.
					headersOrIntroKeywordsExist = true;
				}
				else if (IsKeyWordStart(tok))
				{
					// A \k with no preceding paragraph marker ends the previous entry here.
					if (!headersOrIntroKeywordsExist)
						AddEntry(catzr, curGlossaryKey, entryBldr, existingGlossaryList);
					isKeyword = true;
					headersOrIntroKeywordsExist = false;
				}
				// Every token is appended after the checks, so the marker that caused a flush
				// begins the new buffer.
				entryBldr.Append(tok.ToUsfm(false, true));
			}
			// This flushes whatever follows the last marker.
			AddEntry(catzr, curGlossaryKey, entryBldr, existingGlossaryList);
			return existingGlossaryList;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Determines whether the given token is the start of a keyword.
		/// </summary>
		/// <param name="tok">The token.</param>
		/// ------------------------------------------------------------------------------------
		private static bool IsKeyWordStart(UsfmToken tok)
		{
			return tok.Marker == "k" || tok.Marker == "+k";
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Adds the entry to the glossaries.
		/// </summary>
		/// <param name="cc"></param>
		/// <param name="glossaryKey">The glossary key.</param>
		/// <param name="entryBldr">The entry text.</param>
		/// <param name="glossaryMap">The glossaries.</param>
		/// ------------------------------------------------------------------------------------
		private static void AddEntry(CharacterCategorizer cc, string glossaryKey, StringBuilder entryBldr,
			IDictionary<string, GlossaryEntry> glossaryMap)
		{
			// An empty buffer adds nothing, so back-to-back flushes create no empty paragraphs.
			if (entryBldr.Length == 0)
				return;

			// A trailing space keeps words apart when GetDefinition joins paragraphs without a
			// separator.
			if (!char.IsWhiteSpace(entryBldr[entryBldr.Length - 1]))
				entryBldr.Append(' ');

			GlossaryEntry entry;
			var lowerGlossaryKey = cc.ToLower(glossaryKey);
			// A repeated keyword appends its paragraphs to the first entry, which keeps the first
			// Keyword's casing.
			if (!glossaryMap.TryGetValue(lowerGlossaryKey, out entry))
				entry = new GlossaryEntry(glossaryKey, new List<string>());

			entry.EntryParaUsfm.Add(entryBldr.ToString());
			glossaryMap[lowerGlossaryKey] = entry;
			entryBldr.Length = 0;
		}
		#region Nested classes

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// A class containing a definition of a private comparer for sorting/comparing glossary
		/// words.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public class CompareGlossaryEntries : IComparer<string>
		{
			#region sortOption Enum
			/// -----------------------------------------------------------------------------
			/// <summary>
			/// An enum that describes all the options of sorting glossary entries
			/// </summary>
			/// -----------------------------------------------------------------------------
			public enum SortOptions
			{
				/// <summary>Just sort the entries as they are.</summary>
				Default = 0,
				/// <summary>Ignore leading punctuation when sorting.</summary>
				IgnoreLeadingPunctuation,
				/// <summary>Ignore trailing punctuation when sorting.</summary>
				IgnoreTrailingPunctuation,
				/// <summary>Ignore both leading and trailing punctuation when sorting.</summary>
				IgnorePunctuation
			}
			#endregion

			private readonly CharacterCategorizer _characterCategorizer;
			private readonly SortOptions _sortOption;
			private readonly IComparer<string> _collator;

			/// ------------------------------------------------------------------------------------
			/// <summary>
			/// Initializes a new instance of the <see cref="CompareGlossaryEntries"/> class.
			/// </summary>
			/// <param name="scrText">ScrText containing the Glossary.</param>
			/// <param name="sortOption">The way in which the glossaries are to be sorted.</param>
			/// ------------------------------------------------------------------------------------
			public CompareGlossaryEntries(ScrText scrText, SortOptions sortOption = SortOptions.Default)
			{
				_characterCategorizer = scrText.Language.CharacterCategorizer;
				_sortOption = sortOption;
				_collator = ParatextStringCollator.CreateStringCollator(scrText, false);
			}

			/// ------------------------------------------------------------------------------------
			/// <summary>
			/// Compares two glossary entries to determine their sort order.
			/// </summary>
			/// <param name="x">The first glossary word to compare.</param>
			/// <param name="y">The second glossary word to compare.</param>
			/// <returns>
			/// A number less than 0 if the first glossary entry precedes the second in the sort
			/// order; 0 if the entries are considered equivalent; and greater than 0 if the first
			/// glossary entry follows the second in the sort order.
			/// </returns>
			/// ------------------------------------------------------------------------------------
			public int Compare(string x, string y)
			{
				// If either or both x and y are the "special" words, then determine sort order.
				if (x == specialSortKey && y != specialSortKey)
					return -1;		// x goes before y
				// "()" sorts before every other key. Two "()" keys compare equal below.
				if (y == specialSortKey && x != specialSortKey)
					return 1;		// x goes after y
				// Identical strings return 0 without stripping or collating.
				if (x == y)
					return 0;		// they are the same = return 0

				// Strip punctuation if needed
				switch (_sortOption)
				{
					case SortOptions.IgnorePunctuation:
						// This removes punctuation anywhere in the word, not only at the ends.
						x = new string(x.ToCharArray().Where(c => !_characterCategorizer.IsPunctuation(c)).ToArray());
						y = new string(y.ToCharArray().Where(c => !_characterCategorizer.IsPunctuation(c)).ToArray());
						break;
					case SortOptions.IgnoreTrailingPunctuation:
						// For example, "faith." and "faith" are both collated as "faith".
						x = x.TrimEnd(c => _characterCategorizer.IsPunctuation(c));
						y = y.TrimEnd(c => _characterCategorizer.IsPunctuation(c));
						break;
					case SortOptions.IgnoreLeadingPunctuation:
						x = x.TrimStart(c => _characterCategorizer.IsPunctuation(c));
						y = y.TrimStart(c => _characterCategorizer.IsPunctuation(c));
						break;
				}

				// A 0 here makes the sorted map treat the two keys as one key.
				return _collator.Compare(x, y);
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// A class representing an entry in the glossaries
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public class GlossaryEntry
		{
			#region Data members
			/// <summary>Keyword for the entry</summary>
			public readonly string Keyword;
			/// <summary>Paragraph USFM strings, starting with a \p paragraph marker and the keyword marker</summary>
			public readonly List<string> EntryParaUsfm;
			#endregion

			/// ------------------------------------------------------------------------------------
			/// <summary/>
			/// ------------------------------------------------------------------------------------
			public GlossaryEntry(string key, List<string> parasUsfm)
			{
				Keyword = key;
				// The list is stored as given, and AddEntry keeps adding paragraphs to it after
				// construction.
				EntryParaUsfm = parasUsfm;
			}

			#region Overrides of Object
			/// <summary>
			/// Determines whether the specified object is equal to the current object.
			/// </summary>
			/// <returns>
			/// true if the specified object  is equal to the current object; otherwise, false.
			/// </returns>
			public override bool Equals(object obj)
			{
				var entry = obj as GlossaryEntry;
				// Equality needs the same Keyword case and the same paragraphs in the same order.
				return entry != null && entry.Keyword == Keyword &&
						entry.EntryParaUsfm.SequenceEqual(EntryParaUsfm);
			}

			/// <summary>
			/// Serves as a hash function for a particular type.
			/// </summary>
			/// <returns>
			/// A hash code for the current <see cref="T:System.Object"/>.
			/// </returns>
			public override int GetHashCode()
			{
				// Equal entries share a Keyword, so hashing only the Keyword stays consistent with
				// Equals.
				return Keyword.GetHashCode();
			}

			/// <summary>
			/// Returns a string that represents the current object.
			/// </summary>
			/// <returns>
			/// A string that represents the current object.
			/// </returns>
			public override string ToString()
			{
				return Keyword + " - " + string.Join("", EntryParaUsfm);
			}
			#endregion
		}
		#endregion
	}
}
