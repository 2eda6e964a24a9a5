/*
 * Covers small foundation types: HexId parsing, ExtendedRegex shorthand classes, and the parsing
 * and formatting of quote and continuer marks. Each test builds its values from literals and
 * touches no project or disk.
 */
using System;
using Paratext.Data;
using Paratext.Data.ProjectSettingsAccess;
using Xunit;

namespace Tests.Foundation
{
	public class IdsAndSettingsTests
	{
		[Fact]
		public void HexId_RoundTripsAndRefusesNonHex()
		{
			var id = HexId.CreateNew();
			// ToString and FromStr round-trip a new id to an equal value.
			Assert.Equal(id, HexId.FromStr(id.ToString()));
			Assert.Null(HexId.FromStrSafe("not hex"));
			// A string ending in "res" is accepted by both parsers, and the two give equal ids.
			// FromStrSafe returns null where FromStr throws.
			Assert.Equal(HexId.FromStr("0123res"), HexId.FromStrSafe("0123res"));
			Assert.ThrowsAny<ArgumentException>(() => HexId.FromStr("xyz1"));
		}

		[Fact]
		public void ExtendedRegex_MatchesIndicShorthandClasses()
		{
			// ExtendedRegex accepts the names \p{IC} and \p{IMP}, which plain .NET Regex rejects
			// as unknown property names.
			var consonants = new ExtendedRegex(@"^\p{IC}+$");
			Assert.Matches(consonants, "\u0915\u0916");   // Devanagari
			Assert.Matches(consonants, "\u0D15\u0D16");   // Malayalam
			Assert.DoesNotMatch(consonants, "abc");
			var preBase = new ExtendedRegex(@"\p{IMP}");
			Assert.Matches(preBase, "\u0915\u093F");      // Devanagari vowel sign I
			Assert.Matches(preBase, "\u0D15\u0D46");      // Malayalam vowel sign E
		}

		[Fact]
		public void QuoteAndContinuerMarks_ParseAndFormatBack()
		{
			// A space separates the begin marks from the end marks, and "|" separates a mark from
			// its alternate. ToString writes the same form back.
			var quotes = new QuoteMarks("«|“ »|”");
			Assert.Equal("«", quotes.Begin);
			Assert.Equal("“", quotes.AltBegin);
			Assert.Equal("»", quotes.End);
			Assert.Equal("«|“ »|”", quotes.ToString());
			Assert.False(new QuoteMarks("").IsSet);

			// The mark is given as the second argument with an empty first one, and ToString shows
			// only that mark.
			var continuer = new ContinuerMarks("", "«");
			Assert.Equal("«", continuer.ToString());
			// Get(true) returns the alternate, the part after "|".
			Assert.Equal("‹", new ContinuerMarks("«|‹").Get(true));
			// With an empty primary mark, ToString keeps the leading "|" so that the alternate
			// stays in its position.
			Assert.Equal("|‹", new ContinuerMarks("|‹").ToString());
		}
	}
}
