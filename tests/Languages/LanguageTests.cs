/*
 * Checks LanguageId: building from parts, parsing, private-use fallback for unknown parts, and
 * conversion from Ethnologue and Paratext 7 forms. Further tests cover name and macrolanguage
 * lookup, a writing-system repository saved to a temporary folder, and finding multigraphs in
 * LanguageCharacters.
 */
using System;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Languages;
using SIL.WritingSystems;
using UnicodeHelper;
using Xunit;

namespace Tests.Languages
{
	public class LanguageTests
	{
		[Fact]
		public void LanguageIdIsBuiltFromPartsAndParsedFromItsString()
		{
			// Full names are turned into codes: "Latin" gives Latn and "United States" gives US.
			// DisplayId uses the three-letter code eng where Id uses en.
			var id = new LanguageId("en", "Latin", "United States", "fonipa");
			Assert.Equal("en-Latn-US-fonipa", id.Id);
			Assert.Equal("eng-Latn-US-fonipa", id.DisplayId);

			// Parsing the id's string gives an equal LanguageId with the same four parts.
			var parsed = new LanguageId(id.ToString());
			Assert.Equal(id, parsed);
			Assert.Equal(("en", "Latn", "US", "fonipa"), (parsed.Code, parsed.Script, parsed.Region, parsed.Variant));
			Assert.Equal("English", parsed.Iso639Name);
		}

		[Fact]
		public void UnknownPartsFallBackToPrivateUse()
		{
			var id = new LanguageId("My Lang", "Klingon", "Xy land", null);
			// Unknown names become the private-use codes qaa, Qaaa and QM, and shortened forms of
			// the given names follow "x-": "My Lang" gives myl, "Klingon" gives Klin, "Xy land"
			// gives XY.
			Assert.Equal("qaa-Qaaa-QM-x-myl-Klin-XY", id.Id);
			Assert.True(id.IsValid);
			Assert.Equal("qaa", id.Code);
			// A registered variant goes before the private use part.
			Assert.Equal("fonipa", new LanguageId("My Lang", "Klingon", null, "fonipa").Variant);
		}

		[Fact]
		public void ImpliedScriptIsDroppedOnlyWhenAsked()
		{
			// With the last argument true, Cyrl is dropped for ru but kept for sr.
			Assert.Equal("ru", new LanguageId("ru", "Cyrl", null, null, true).Id);
			Assert.Equal("ru-Cyrl", new LanguageId("ru", "Cyrl", null, null).Id);
			Assert.Equal("sr-Cyrl", new LanguageId("sr", "Cyrl", null, null, true).Id);
		}

		[Fact]
		public void EthnologueAndParatext7IdsAreConverted()
		{
			// The three-letter eng is shortened to en, and the private-use part is kept.
			Assert.Equal("en-x-bz", LanguageId.FromEthnologueCode("eng-x-bz").Id);
			// The Paratext 7 form "x-grc:::" becomes plain grc.
			Assert.Equal("grc", LanguageId.ConvertParatext7Id(new LanguageId("x-grc:::")).Id);
		}

		[Fact]
		public void LanguageIsFoundByCommonNameUnlessAmbiguous()
		{
			Assert.Equal("cmn", LanguageIdHelper.FromCommonLanguageName("Mandarin").Id);
			Assert.Equal("la", LanguageIdHelper.FromCommonLanguageName("Latin (Uni)").Id);
			// Both names give null: the test's name treats Swahili as ambiguous, and Klingon is
			// not found at all.
			Assert.Null(LanguageIdHelper.FromCommonLanguageName("Swahili"));
			Assert.Null(LanguageIdHelper.FromCommonLanguageName("Klingon"));
		}

		[Fact]
		public void MacrolanguageOfMemberIsNamed()
		{
			Assert.Equal("Chinese", MacroLanguageHelper.GetMacroLanguage(new LanguageId("cmn", null, null, null)));
			// The macrolanguage is also found from the colon-separated string form "arz:::".
			Assert.Equal("Arabic", MacroLanguageHelper.GetMacroLanguage(new LanguageId("arz:::")));
			Assert.Null(MacroLanguageHelper.GetMacroLanguage(new LanguageId("en", null, null, null)));
		}

		[Fact]
		public void WritingSystemIsSavedToFolderAndReadBack()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ws" + Guid.NewGuid().ToString("N"));
			try
			{
				// The repository is re-initialized on the same folder after each save, so each
				// TryGet reads what was written to disk rather than what is held in memory.
				WritingSystemRepository.Initialize(GlobalWritingSystemRepository.Initialize(folder));
				WritingSystemRepository.Set(new WritingSystemDefinition("fr-FR"));
				WritingSystemRepository.Save();

				WritingSystemRepository.Initialize(GlobalWritingSystemRepository.Initialize(folder));
				Assert.True(WritingSystemRepository.TryGet("fr-FR", out WritingSystemDefinition ws));
				Assert.Equal(new LanguageId("fr", null, "FR", null), ws.GetLanguageId());

				// Save is called again after Remove, and only then does a fresh load miss fr-FR.
				WritingSystemRepository.Remove("fr-FR");
				WritingSystemRepository.Save();
				WritingSystemRepository.Initialize(GlobalWritingSystemRepository.Initialize(folder));
				Assert.False(WritingSystemRepository.TryGet("fr-FR", out ws));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void MultigraphsAreFoundInWordByCase()
		{
			// Each string is a space-separated list, and "/" separates a lower-case form from its
			// upper-case one. Only single cased letters appear in the letter lists. ng/NG and ch
			// are multigraphs, while o with a combining acute counts as neither.
			var chars = new LanguageCharacters(new CharacterCategorizer(), new[] { "a/A ng/NG", "ch o\u0301 b/B" }, '/');
			Assert.Equal("ab", chars.LowerCaseLetters);
			Assert.Equal("AB", chars.UpperCaseLetters);
			Assert.Equal(new[] { "ng", "NG", "ch" }, chars.Multigraphs.Select(m => m.ToString()));

			var word = new UString("aNGach");
			// At index 0 the word has the single letter a, so no multigraph is found.
			Assert.Null(chars.GetMultigraph(word, 0));
			UString upper = chars.GetMultigraph(word, 1);
			Assert.Equal("NG", upper.ToString());
			Assert.True(chars.IsUpperMultigraph(upper));
			// Index 4 starts "ch", which has no upper-case form and so is not cased.
			UString uncased = chars.GetMultigraph(word, 4);
			Assert.Equal("ch", uncased.ToString());
			Assert.False(chars.IsCasedMultigraph(uncased));
			Assert.True(chars.IsLowerMultigraph("ng"));
		}

		[Fact]
		public void LongestMultigraphWinsAndShorterOneIsKeptWhenLongerFails()
		{
			// A null categorizer is accepted. Both "ng" and "ngw" are defined, and the longer one
			// wins when the next character allows it.
			var chars = new LanguageCharacters(null, new[] { "ng ngw" }, '/');
			Assert.Equal("ngw", chars.GetMultigraph(new UString("ngwa"), 0).ToString());
			// In "nga" the w is missing, so the shorter "ng" is returned instead of nothing.
			Assert.Equal("ng", chars.GetMultigraph(new UString("nga"), 0).ToString());
			// "n" starts a multigraph but is not one itself.
			Assert.True(chars.IsMultigraphStart("n"));
			Assert.False(chars.IsMultigraph("n"));
		}
	}
}
