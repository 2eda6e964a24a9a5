using System;
using System.Collections.Generic;
using System.Linq;
using PtxUtils;
using UnicodeHelper;
using static System.StringComparer;

namespace Paratext.Data.Languages
{
	/// <summary>
	/// Maintains a set of categories of single and multi-codepoint strings representing characters
	/// in a language. This contains three collections of letters, the upper case letters,
	/// the lower case letters and those for which case distiction isn't supported. It also
	/// contains two collections of multi-codepoint constructs with just lower case characters and
	/// just upper case characters. While its potential knowledge of whether a letter is a multigraph
	/// could have been included with the List of letters, this enables users to perform tests such
	/// as determining that a set of codepoints consists of three characters, one of which is a letter and
	/// the other two making up a single multi-codepoint character.
	/// </summary>
	public sealed class LanguageCharacters
	{
		private readonly List<UCodepoint> lowerCaseLetters = new List<UCodepoint>();
		private readonly List<UCodepoint> upperCaseLetters = new List<UCodepoint>();
		private readonly List<UCodepoint> noCaseLetters = new List<UCodepoint>();
		private readonly List<UString> allCharacters = new List<UString>();
		private readonly List<UString> multigraphs = new List<UString>();
		private readonly HashSet<UString> upperMultigraphs = new HashSet<UString>();
		private readonly HashSet<UString> lowerMultigraphs = new HashSet<UString>();
		private readonly MultigraphTree tree = new MultigraphTree();

		private sealed class MultigraphTree
		{
			public void Add(UString multigraph)
			{
				// A missing first codepoint gets a fresh node; an empty string would throw here,
				// so callers must pass at least one codepoint.
				if (!tree.TryGetValue(multigraph[0], out MultigraphChar start))
					tree[multigraph[0]] = start = new MultigraphChar();
				// The root dictionary holds the first codepoint, so descent starts at index 1.
				AddNode(multigraph, 1, start);
			}

			public bool IsMultigraphStart(UString str)
			{
				// True when the whole of str is a prefix of some stored multigraph, complete or
				// not.
				return tree.TryGetValue(str[0], out MultigraphChar c) && c.IsMultigraphStart(str, 1);
			}

			public bool IsMultigraph(UString str)
			{
				return tree.TryGetValue(str[0], out MultigraphChar c) && c.IsMultigraph(str, 1);
			}

			/// <summary>
			/// Returns the longest stored multigraph beginning at index, or null when none starts
			/// there.
			/// </summary>
			public UString GetMultigraph(UString str, int index)
			{
				if (tree.TryGetValue(str[index], out var c))
				{
					var points = new List<UCodepoint>();
					points.Add(str[index]);
					return c.GetMultigraph(points, str, index + 1);
				}

				return null;
			}

			private static void AddNode(UString multigraph, int charIndex, MultigraphChar currentGraph)
			{
				// Running past the last codepoint ends the descent; the end flag has already been
				// set on the last node.
				if (charIndex == multigraph.Length)
					return;
				if (!currentGraph.NextChar.TryGetValue(multigraph[charIndex], out var newNode))
					currentGraph.NextChar[multigraph[charIndex]] = newNode = new MultigraphChar();
				// The final codepoint's node is marked as a multigraph end, so "ng" and "ngw" can
				// both end on the same path.
				if (charIndex == multigraph.Length - 1)
					newNode.IsEnd = true;
				AddNode(multigraph, ++charIndex, newNode);
			}

			readonly Dictionary<UCodepoint, MultigraphChar> tree = new Dictionary<UCodepoint, MultigraphChar>();
		}

		private sealed class MultigraphChar
		{
			public Dictionary<UCodepoint, MultigraphChar> NextChar => nextChar;
			public bool IsEnd
			{
				// Only this class reads the end flag; the tree only sets it.
				private get;
				set;
			}

			public bool IsMultigraphStart(UString str, int index)
			{
				// Reaching the end of the input without a missing branch means the input is a
				// prefix.
				if (index == str.Length)
					return true;
				if (nextChar.TryGetValue(str[index], out MultigraphChar c))
					return c.IsMultigraphStart(str, ++index);
				return false;
			}

			public bool IsMultigraph(UString str, int index)
			{
				// Matching every codepoint is not enough; a multigraph is found only if the path
				// ends on a marked node.
				if (index == str.Length)
					return IsEnd;
				if (nextChar.TryGetValue(str[index], out MultigraphChar c))
					return c.IsMultigraph(str, ++index);
				return false;
			}
			/// <summary>
			/// Extends points greedily and backs off to the longest shorter match, so with "ng" and
			/// "ngw" stored, "ngx" yields "ng".
			/// </summary>
			public UString GetMultigraph(List<UCodepoint> points, UString str, int index)
			{
				if (index == str.Length)
					return IsEnd ? new UString(points) : null;
				if (nextChar.TryGetValue(str[index], out MultigraphChar c))
				{
					// Records how many codepoints were matched before trying a longer match, so
					// they can be restored if it fails.
					int numChars = points.Count;
					points.Add(str[index]);
					UString s = c.GetMultigraph(points, str, index + 1);
					if (s != null)
						return s;
					// The longer path failed, so this node's own match is used once the codepoints
					// added by the deeper attempt are dropped.
					if (IsEnd)
					{
						// The deeper call may have appended several codepoints, so trimming back
						// to numChars is required, not just one removal.
						while (points.Count > numChars)
							points.RemoveAt(points.Count - 1);
						return new UString(points);
					}
				}
				else if (IsEnd)
					return new UString(points);
				// A root node is never marked as an end, so a single codepoint alone never counts
				// as a multigraph.
				return null;
			}

			readonly Dictionary<UCodepoint, MultigraphChar> nextChar = new Dictionary<UCodepoint, MultigraphChar>();
		}

		public LanguageCharacters()
		{
		}

		/// <summary>
		/// Each line holds space-separated entries; an entry is either one string or a lower/upper
		/// pair joined by separator, e.g. "a/A".
		/// </summary>
		public LanguageCharacters(CharacterCategorizer cc, IEnumerable<string> langChars, char separator) : this()
		{
			foreach (UString[] strings in langChars.SelectMany(line => LowerUpperPairs(line, separator)))
			{
				// Add all the characters to the allCharacters list, including or ignoring multigraphs for now.
				allCharacters.Add(strings[0]);
				// A lone entry is either a multigraph or, if a single codepoint not already cased,
				// an uncased letter.
				if (strings.Length == 1)
				{
					UString multigraph = strings[0];
					// Entries with two or more non-diacritic codepoints are multigraphs; a letter
					// plus diacritics is not.
					if (IsMultigraphFromText(multigraph, cc))
						AddMultigraph(multigraph);
					else if (strings.Length == 1 && multigraph.Length == 1 && lowerCaseLetters.IndexOf(multigraph[0]) < 0 && upperCaseLetters.IndexOf(multigraph[0]) < 0)
						noCaseLetters.Add(multigraph[0]);
					// Entries of three or more parts are added to allCharacters by their first
					// part only.
					continue;
				}
				if (strings.Length == 2)
				{
					// Both halves of a pair count as characters even when neither is a letter or
					// multigraph.
					allCharacters.Add(strings[1]);
					// Pairs of single codepoints are cased letters; diacritics and duplicates are
					// skipped by AddLetter.
					if (strings[0].Length == 1 && strings[1].Length == 1)
					{
						AddLetter(cc, lowerCaseLetters, strings[0][0]);
						AddLetter(cc, upperCaseLetters, strings[1][0]);
					}
					else if (IsMultigraphFromText(strings[0], cc) && IsMultigraphFromText(strings[1], cc))
					{
						AddMultigraph(strings[0]);
						lowerMultigraphs.Add(strings[0]);
						AddMultigraph(strings[1]);
						upperMultigraphs.Add(strings[1]);
					}
				}
			}
		}

		/// <summary>
		/// Gets all the letters for which case is not considered an aspect of their identity.
		/// </summary>
		public string NoCaseLetters => string.Join("", noCaseLetters.Select(c => c.ToString()));

		/// <summary>
		/// Gets all the letters that may appear in lower case.
		/// </summary>
		public string LowerCaseLetters => string.Join("", lowerCaseLetters.Select(c => c.ToString()));

		/// <summary>
		/// Gets all the letters that may appear in upper case.
		/// </summary>
		public string UpperCaseLetters => string.Join("", upperCaseLetters.Select(c => c.ToString()));

		/// <summary>
		/// Gets all the characters, including uncased characters, letters in both upper and lower case,
		/// as well as multicodepoint constructs.
		/// </summary>
		public IEnumerable<UString> AllCharacters => allCharacters;

		/// <summary>
		/// Gets all the multicodepoint constructs.
		/// </summary>
		public IEnumerable<UString> Multigraphs => multigraphs;

		public bool IsMultigraphStart(string str)
		{
			// Input is normalized before lookup because multigraphs are stored normalized.
			return tree.IsMultigraphStart(new UString(str.Normalize()));
		}

		public bool IsMultigraph(string str)
		{
			return tree.IsMultigraph(new UString(str.Normalize()));
		}

		public UString GetMultigraph(UString text, int i)
		{
			// text is not normalized here, so it must already match the normalized form stored in
			// the tree.
			return tree.GetMultigraph(text, i);
		}

		/// <summary>
		/// Tests if the specified multigraph consists of letters that are all lower case.
		/// </summary>
		public bool IsLowerMultigraph(string multigraph) => lowerMultigraphs.Contains(new UString(multigraph));

		/// <summary>
		/// Tests if the specified multigraph consists of letters that are all lower case.
		/// </summary>
		public bool IsLowerMultigraph(UString multigraph) => lowerMultigraphs.Contains(multigraph);

		/// <summary>
		/// Tests if the specified multigraph consists of letters that are all upper case.
		/// </summary>
		public bool IsUpperMultigraph(string multigraph) => upperMultigraphs.Contains(new UString(multigraph));

		/// <summary>
		/// Tests if the specified multigraph consists of letters that are all upper case.
		/// </summary>
		public bool IsUpperMultigraph(UString multigraph) => upperMultigraphs.Contains(multigraph);

		/// <summary>
		/// Tests if the specified multigraph consists of letters that are all either upper or lower case.
		/// </summary>
		public bool IsCasedMultigraph(UString multigraph) => IsUpperMultigraph(multigraph) || IsLowerMultigraph(multigraph);

		private static bool IsDiacritic(CharacterCategorizer cc, UCodepoint c)
		{
			// Without a categorizer, the general Unicode diacritic test is used.
			if (cc == null)
				return StringUtils.IsUnicodeDiacritic(c);
			return cc.IsDiacritic(c);
		}

		private static void AddLetter(CharacterCategorizer cc, List<UCodepoint> letters, UCodepoint letter)
		{
			if (letters.IndexOf(letter) >= 0)
				return;
			if (IsDiacritic(cc, letter))
				return;
			letters.Add(letter);
		}

		private static IEnumerable<UString[]> LowerUpperPairs(string line, char separator)
		{
			List<UString[]> strings = new List<UString[]>();
			// Repeated spaces produce no empty entries.
			string[] pairs = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string pairString in pairs)
			{
				// Normalizing causes some complications. The issue here is that of a composed character
				// compared with a decomposed one. The problem case is when a language has a precomposed
				// character, but the HelpsTextBox auto correct changes the decomposed into the composed one, but
				// the user has stored a version of the text that used the composed character. In that case they
				// will now not be able to type it since it is no longer found in the character inventory. At
				// some point we may decide to normalize the input before detecting compliance of the input with
				// the character inventory, even if we change it to a an ASCII decomposition approximating the
				// composition. But in the mean time we are trying to minimize user confusion, so we don't want
				// to convert their input unexpectedly. They should still be able to type their data no matter
				// whether they enter pre-composed or decomposed char equivalents.
				var singleGraphs = pairString.Split(separator);
				// Entries are stored as typed, without normalization, so composed and decomposed
				// forms stay distinct.
				strings.Add(singleGraphs.Select(s => new UString(s)).ToArray());
			}

			return strings;
		}

		private bool IsMultigraphFromText(UString text, CharacterCategorizer cc)
		{
			// Diacritics don't count toward length, so "e" with a combining accent is one
			// character, not a multigraph.
			return text.Length > 1 && text.Count(c => !IsDiacritic(cc, c)) > 1;
		}

		private void AddMultigraph(UString multigraph)
		{
			// Normalizing here makes lookups match regardless of how the entry was composed.
			UString nMultigraph = multigraph.Normalize();
			tree.Add(nMultigraph);
			multigraphs.Add(nMultigraph);
		}
	}
}
