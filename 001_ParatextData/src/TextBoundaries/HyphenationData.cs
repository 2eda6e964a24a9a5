/*
 * Parses and writes the hyphenated word list: quoted Name = "value" setting lines and one
 * hyphenated word per line. Words are keyed by their lowercase letters with hyphenation points
 * removed; the stored form is lowercase and uses "=" for soft hyphens whatever the file uses. A
 * leading "*" marks a locked word, others are guesses, and Write puts locked words first, each
 * group sorted ordinally, turning "=" back into the file's soft hyphen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PtxUtils;

namespace Paratext.Data.TextBoundaries
{
	public class HyphenationData
	{
		public Dictionary<string, HyphenationDataEntry> Entries;

		private string hardHyphen;
		private string softHyphen;
		private string wordPattern;

		public HyphenationData()
		{
			Entries = new Dictionary<string, HyphenationDataEntry>();
			hardHyphen = "-";
			softHyphen = "=";
			// U+00AD is the Unicode soft hyphen character.
			SoftHyphenOut = "\u00AD";
			HyphenatedMarkers = "cd iex im imi imq ip ipi ipq ipr m mi nb p p1 p2 p3 ph ph1 ph2 ph3 pi pi1 pi2 pi3 pm pmc pmo pmr";
		}

		public string SoftHyphenOut { get; private set; }

		public string HyphenatedMarkers { get; private set; }

		public bool HadRedundancy { get; private set; }

		public bool HadUppperCase { get; private set; }

		public static HyphenationData Read(string textFileData)
		{
			var lines = Regex.Split(textFileData, @"[\r]?\n");
			var result = new HyphenationData();
			lines = lines.Where(l => l.Trim().Length > 0 && l[0] != '#').ToArray();
			result.hardHyphen = GetQuotedValue(lines, "HardHyphen", "-");
			result.softHyphen = GetQuotedValue(lines, "SoftHyphen", "=");
			result.SoftHyphenOut = GetQuotedValue(lines, "SoftHyphenOut", "\u00AD");
			// The file may give an empty marker list; the constructor's list is the fallback only
			// when the setting is absent.
			result.HyphenatedMarkers = GetQuotedValue(lines, "HyphenatedMarkers", result.HyphenatedMarkers, true);
			result.wordPattern = GetQuotedValue(lines, "WordPattern", "", true);
			result.HadUppperCase = false;
			result.HadRedundancy = false;
			// Rejected because "=" marks soft hyphens in the stored entries.
			if (result.hardHyphen == "=")
				throw new InvalidDataException("Hard hyphen in hyphenation file cannot be \"=\"");
			foreach (var str in lines)
			{
				// Setting lines such as SoftHyphen = "~" match this pattern and are skipped; every
				// other line is a word.
				if (!Regex.IsMatch(str, "^\\s*\\w+\\s*=\\s*\"(\\S+\\s*)*\"\\s*$"))
				{
					var upperChars = false;
					// A leading "*" marks the word as locked in the file; lines without it are
					// guesses.
					var isGuess = !str.StartsWith("*", StringComparison.Ordinal);
					var withSoftHyphens = str;
					if (!isGuess)
						withSoftHyphens = withSoftHyphens.Substring(1);
					withSoftHyphens = withSoftHyphens.Replace(result.softHyphen, "=").Trim();
					var chars = withSoftHyphens.Replace("=", "");
					// A line holding only soft hyphen marks or "*" gives an empty word and is
					// skipped.
					if (chars.Length == 0)
						continue;
					var key = chars.ToLowerInvariant();
					if (!key.Equals(chars))
					{
						result.HadUppperCase = true;
						upperChars = true;
					}

					if (result.Entries.TryGetValue(key, out var data))
					{
						result.HadRedundancy = true;
						// On a duplicate, a locked line wins over a guess, and over a locked entry
						// too if the new line is all lowercase; e.g. "*Walk=ing" after a locked
						// "walk=ing" is ignored, but after a guess it replaces it.
						if (!isGuess && (data.Guess || !upperChars))
						{
							result.Entries[key] = new HyphenationDataEntry(key, withSoftHyphens.ToLowerInvariant(), isGuess);
						}
					}
					else
					{
						result.Entries[key] = new HyphenationDataEntry(key, withSoftHyphens.ToLowerInvariant(), isGuess);
					}
				}
			}

			return result;
		}

		public static string Write(HyphenationData data)
		{
			var sb = new StringBuilder();
			sb.Append("#Hyphenated Word List v2.0" + StringUtils.Crlf);
			sb.Append("#You may edit words and force them to stay as you edit them by putting an * in front of the line." + StringUtils.Crlf);
			sb.Append("#Special equate lines used by Publishing Assistant" + StringUtils.Crlf);
			sb.Append("HardHyphen = \"" + data.hardHyphen + "\"" + StringUtils.Crlf);
			sb.Append("SoftHyphen = \"" + data.softHyphen + "\"" + StringUtils.Crlf);
			sb.Append("SoftHyphenOut = \"" + data.SoftHyphenOut + "\"" + StringUtils.Crlf);
			sb.Append("HyphenatedMarkers = \"" + data.HyphenatedMarkers + "\"" + StringUtils.Crlf);
			if (!string.IsNullOrEmpty(data.wordPattern))
				sb.Append("WordPattern = \"" + data.wordPattern + "\"" + StringUtils.Crlf);
			var list = data.Entries.Values.ToList();
			list.Sort((h1, h2) => string.CompareOrdinal(h1.Word, h2.Word));
			// Locked words are written with "*" first, then guesses; uppercase from the file is
			// lost because entries are stored lowercase.
			foreach (var entry in list.Where(e => !e.Guess))
				sb.Append("*" + entry.Hyphenation.Replace("=", data.softHyphen) + StringUtils.Crlf);
			foreach (var entry in list.Where(e => e.Guess))
				sb.Append(entry.Hyphenation.Replace("=", data.softHyphen) + StringUtils.Crlf);
			return sb.ToString();
		}

		private static string GetQuotedValue(string[] lines, string name, string defaultValue, bool allowEmpty = false)
		{
			foreach (var line in lines)
			{
				// The name is not anchored and matching ignores case; the greedy group runs to the
				// last quote on the line.
				var match = Regex.Match(line, "\\s*" + name + "\\s*=\\s*\"(.*)\"", RegexOptions.IgnoreCase);
				if (match.Success)
				{
					// An empty value is skipped unless allowEmpty, so a later line or the default
					// is used.
					if (allowEmpty || match.Groups[1].Value.Length > 0)
						return StringUtils.ReplaceUnicodeEscapeCharacters(match.Groups[1].Value);
				}
			}

			return defaultValue;
		}
	}
}
