/*
 * Tests for the main USFM jobs on the test project's Genesis. Most tests write the richer Genesis
 * text below through Open; a few write their own short book or use none. The jobs covered are
 * reading verses as tokens, USFM or plain text, and extracting passages. Also tested: conversion
 * to USX and back, USX import, flattening nested character styles, word diffs, regex change
 * tables, and glossary editing. Each test uses its own TestProject, so tests share no files.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Paratext.Data;
using Paratext.Data.UsfmDiff;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.Usfm
{
	/// <summary>
	/// The jobs of the USFM layer, each on the test project with a richer Genesis: a heading,
	/// paragraphs, two chapters, a footnote, a cross reference and character styles.
	/// </summary>
	[Collection("ProjectModel")]
	public class UsfmJobsTests
	{
		/// <summary>
		/// Chapter 1 has a heading, three verses over two paragraphs, a footnote in 1:1, a cross
		/// reference in 1:2, and a \+w with a lemma attribute nested in \wj in 1:3. Chapter 2 has a
		/// heading and two verses.
		/// </summary>
		public const string Genesis = "\\id GEN Test\r\n\\h Genesis\r\n\\mt1 Genesis\r\n\\c 1\r\n\\s1 The Creation\r\n\\p\r\n" +
			"\\v 1 In the beginning \\nd God\\nd* created the heavens.\\f + \\fr 1.1 \\ft Or: the sky.\\f*\r\n" +
			"\\v 2 The earth was \\add empty\\add*.\\x - \\xo 1.2 \\xt Jer 4.23\\x*\r\n\\p\r\n" +
			"\\v 3 God said, \\wj Let there be \\+w light|lemma=\"light\"\\+w*\\wj*.\r\n" +
			"\\c 2\r\n\\s1 Rest\r\n\\p\r\n\\v 1 Thus the heavens were finished.\r\n\\v 2 On the seventh day God rested.\r\n";

		/// <summary>
		/// The book file is written before the project is opened, under the test project's Genesis
		/// file name.
		/// </summary>
		internal static ScrText Open(TestProject project)
		{
			File.WriteAllText(Path.Combine(project.Dir, "01GENTPJ.SFM"), Genesis);
			return project.Open();
		}

		[Fact]
		public void ReadByVerseGivesTokensUsfmAndTextOfVerseAndRangeAndReportsMissingVerse()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = Open(project);
				ScrParser parser = scrText.Parser;
				var verse1 = new VerseRef(1, 1, 1, scrText.Settings.Versification);

				// The tokens start with the verse marker and include the footnote.
				VerseTokens tokens = parser.GetVerseTokens(verse1, true, true);
				Assert.Equal(UsfmTokenType.Verse, tokens.Tokens[0].Type);
				Assert.Contains(tokens.Tokens, t => t.Type == UsfmTokenType.Note && t.Marker == "f");
				Assert.StartsWith("\\v 1 In the beginning \\nd God\\nd* created the heavens.\\f + \\fr 1.1 \\ft Or: the sky.\\f*",
					parser.GetVerseUsfmText(verse1));
				// Plain text drops markers and the footnote's content.
				Assert.Equal("In the beginning God created the heavens.", parser.GetVerseText(verse1).Trim());

				var range = new VerseRef("GEN 1:1-2", scrText.Settings.Versification);
				// A range joins its verses' text with a space.
				Assert.Equal("In the beginning God created the heavens. The earth was empty.", parser.GetVerseText(range).Trim());
				// Entries with verse number 0, such as the chapter start and heading, are filtered
				// out so only real verses are compared.
				Assert.Equal(new[] { "1", "2", "3" }, parser.VerseText(1, 1, false).Where(v => v.VerseRef.VerseNum > 0)
					.Select(v => v.VerseRef.Verse));

				// Genesis 1 has only three verses here, so verse 9 is missing and its USFM text is
				// null rather than empty.
				var missing = new VerseRef(1, 1, 9, scrText.Settings.Versification);
				Assert.False(parser.VerseExists(missing));
				Assert.True(parser.VerseExists(verse1));
				Assert.Null(parser.GetVerseUsfmText(missing));
			}
		}

		[Fact]
		public void VerseTextOfVerseOverTwoPoetryLinesKeepsTheLinesApart()
		{
			using (var project = new TestProject())
			{
				File.WriteAllText(Path.Combine(project.Dir, "01GENTPJ.SFM"),
					"\\id GEN\r\n\\c 1\r\n\\q1\r\n\\v 1 The Lord is my shepherd;\r\n\\q2 I shall not want.\r\n");
				ScrText scrText = project.Open();
				// The two poetry lines come out separated by a space, not run together.
				Assert.Equal("The Lord is my shepherd; I shall not want.",
					scrText.GetVerseText(new VerseRef(1, 1, 1, scrText.Settings.Versification)).Trim());
			}
		}

		[Fact]
		public void ExtractPassageWithAndWithoutNotesHeadingsAndVerseNumbers()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = Open(project);
				var first = new VerseRef(1, 1, 1, scrText.Settings.Versification);
				var last = new VerseRef(1, 1, 2, scrText.Settings.Versification);

				var all = new ScrExtractor(scrText) { IncludeVerseNumbers = true, IncludeNotes = true, IncludeSectionHeadings = true };
				// With every option on, the extract keeps the heading, verse numbers, footnote and
				// cross reference, but stops after verse 2.
				string full = all.Extract(first, last);
				Assert.Contains("The Creation", full);
				Assert.Contains("\\v 1 ", full);
				Assert.Contains("\\f + \\fr 1.1 \\ft Or: the sky.\\f*", full);
				Assert.Contains("\\x - ", full);
				Assert.DoesNotContain("\\v 3", full);

				// A default extractor gives the text alone: no verse numbers, notes or headings.
				string plain = new ScrExtractor(scrText).Extract(first, last);
				Assert.Contains("In the beginning", plain);
				Assert.Contains("The earth was", plain);
				Assert.DoesNotContain("\\v ", plain);
				Assert.DoesNotContain("\\f", plain);
				Assert.DoesNotContain("the sky", plain);
				Assert.DoesNotContain("The Creation", plain);
				// A range that ends at the next book's introduction keeps all of this book.
				Assert.Contains("God rested", new ScrExtractor(scrText).Extract(first, new VerseRef(2, 1, 0, scrText.Settings.Versification)));
			}
		}

		[Fact]
		public void ExtractOfVersesInsideBridgeGivesTheBridge()
		{
			using (var project = new TestProject())
			{
				File.WriteAllText(Path.Combine(project.Dir, "01GENTPJ.SFM"),
					"\\id GEN\r\n\\c 1\r\n\\p\r\n\\v 3 Light.\r\n\\v 4-5 Day and night.\r\n\\v 6 Sky.\r\n");
				ScrText scrText = project.Open();
				VerseRef Verse(int verse) => new VerseRef(1, 1, verse, scrText.Settings.Versification);
				var extractor = new ScrExtractor(scrText);
				// Verse 4 and verse 5 each lie in the bridge 4-5, so either one extracts the whole
				// bridge.
				Assert.Equal("\\p Day and night.", extractor.Extract(Verse(4), Verse(4)).Trim());
				Assert.Equal("\\p Day and night.", extractor.Extract(Verse(5), Verse(5)).Trim());
				Assert.Equal("\\p Light. Day and night.", extractor.Extract(Verse(3), Verse(4)).Trim());
			}
		}

		[Fact]
		public void BookConvertsToUsxWithMilestonesNoteAndCharacterStyles()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = Open(project);
				var usx = new XmlDocument();
				// Chapters and verses become milestone pairs with sid and eid. The footnote and
				// nested character styles become note and char elements, and the heading becomes
				// an s1 para.
				usx.LoadXml(UsfmToUsx.ConvertToXmlString(scrText, 1, Genesis, true));

				Assert.Equal("GEN", usx.SelectSingleNode("/usx/book/@code").Value);
				Assert.NotNull(usx.SelectSingleNode("/usx/chapter[@number='1' and @sid='GEN 1']"));
				Assert.NotNull(usx.SelectSingleNode("/usx/chapter[@eid='GEN 1']"));
				Assert.NotNull(usx.SelectSingleNode("/usx/para[@style='p']/verse[@number='1' and @sid='GEN 1:1']"));
				Assert.NotNull(usx.SelectSingleNode("/usx/para[@style='p']/verse[@eid='GEN 1:1']"));
				// Verse 3 ends inside the second p paragraph.
				Assert.NotNull(usx.SelectSingleNode("/usx/para[@style='p']/verse[@eid='GEN 1:3']"));
				Assert.Equal("Or: the sky.", usx.SelectSingleNode("//note[@style='f' and @caller='+']/char[@style='ft']").InnerText);
				Assert.Equal("God", usx.SelectSingleNode("//para/char[@style='nd']").InnerText);
				Assert.Equal("light", usx.SelectSingleNode("//char[@style='wj']/char[@style='w']/@lemma").Value);
				Assert.Equal("The Creation", usx.SelectSingleNode("/usx/para[@style='s1']").InnerText);
			}
		}

		[Fact]
		public void PeripheralBookWithTwoPeriphSectionsConvertsToTwoParts()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = Open(project);
				const string front = "\\id FRT Front matter\r\n\\periph Title Page|id=\"title\"\r\n\\mt1 The Book\r\n" +
					"\\periph Preface|id=\"preface\"\r\n\\p A word first.\r\n";
				// Each \periph section becomes its own USX document, keyed by its id attribute.
				List<KeyValuePair<string, string>> parts = UsfmToUsx.ConvertPeripheralBook(scrText, scrText.DefaultStylesheet, front).ToList();

				Assert.Equal(new[] { "title", "preface" }, parts.Select(p => p.Key));
				var preface = new XmlDocument();
				preface.LoadXml(parts[1].Value);
				// The periph title text is kept in the alt attribute.
				Assert.Equal("Preface", preface.SelectSingleNode("/usx/periph/@alt").Value);
				Assert.Equal("A word first.", preface.SelectSingleNode("/usx/periph/para[@style='p']").InnerText.Trim());
			}
		}

		[Fact]
		public void UsxFragmentTurnsBackIntoUsfmWithOffsets()
		{
			var usx = new XmlDocument { PreserveWhitespace = true };
			usx.LoadXml("<usx version=\"3.0\"><para style=\"p\"><verse number=\"1\" style=\"v\" />In the <char style=\"nd\">Lord</char>." +
				"<note caller=\"+\" style=\"f\"><char style=\"ft\">A note.</char></note></para></usx>");
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				// The XPath expression selects no element. The USFM comes back through the out
				// parameter, and the fragments carry offsets into it.
				List<IFragment> fragments = UsxFragmenter.FindFragments(scrText.DefaultStylesheet, usx.CreateNavigator(),
					XPathExpression.Compile("*[false()]"), out string usfm, false);

				// The ft char gets an explicit \ft* closer in the rebuilt USFM.
				Assert.Equal("\\p \\v 1 In the \\nd Lord\\nd*.\\f + \\ft A note.\\ft*\\f*", usfm);
				IFragment lord = fragments.Single(f => f.Text == "Lord");
				// A fragment's offset is the index of its text in the rebuilt USFM.
				Assert.Equal(usfm.IndexOf("Lord"), lord.Offset);
				Assert.True(lord.FragmentInTextNode);
			}
		}

		[Fact]
		public void UsxFileImportsIntoProjectAndReadsBackAsUsfm()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				string path = Path.Combine(project.Folder, "lev.usx");
				File.WriteAllText(path, "<usx version=\"3.0\"><book code=\"LEV\" style=\"id\">Leviticus</book>" +
					"<chapter number=\"1\" style=\"c\" sid=\"LEV 1\" /><para style=\"p\"><verse number=\"1\" style=\"v\" sid=\"LEV 1:1\" />" +
					"The <char style=\"nd\">Lord</char> called.<verse eid=\"LEV 1:1\" /></para><chapter eid=\"LEV 1\" /></usx>");

				Assert.Equal(3, new UsxImporter(scrText).ImportFile(path));
				string book = scrText.GetText(new VerseRef(3, 1, 0, scrText.Settings.Versification), false, false);
				// The verse and chapter end milestones leave nothing in the USFM; the book element
				// becomes the \id line.
				Assert.Equal("\\id LEV Leviticus\r\n\\c 1\r\n\\p\r\n\\v 1 The \\nd Lord\\nd* called.", book.TrimEnd());
			}
		}

		[Fact]
		public void NestedCharacterStylesFlattenAndUnflattenToTheSameUsfm()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = Open(project);
				var flattener = new UsfmFlattener(scrText, scrText.DefaultStylesheet);
				const string usfm = "\\v 3 God said, \\wj Let there be \\+w light\\+w* now\\wj*.";

				// The nested \+w inside \wj is written as one combined marker, \wj+w.
				string flat = flattener.Flatten(new VerseRef(1, 1, 3, scrText.Settings.Versification), usfm);
				Assert.Contains("\\wj+w light\\wj+w*", flat);
				Assert.DoesNotContain("\\+w", flat);
				// Unflattening must give back the input character for character.
				Assert.Equal(usfm, flattener.Unflatten(flat));
			}
		}

		[Fact]
		public void DiffOfTwoVersionsOfVerseGivesAddedAndRemovedWords()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = Open(project);
				List<DiffToken> diff = DiffToken.DiffUsfm(scrText.DefaultStylesheet, scrText, new VerseRef(1, 1, 1, scrText.Settings.Versification),
					"\\v 1 In the beginning God created the heavens.", "\\v 1 In the start God made the heavens.", false);

				// The diff works word by word: only the changed words are Remove or Add tokens.
				Assert.Equal(new[] { "beginning", "created" }, diff.Where(t => t.Op == DiffTokenOps.Remove).Select(t => t.Text.Trim()));
				Assert.Equal(new[] { "start", "made" }, diff.Where(t => t.Op == DiffTokenOps.Add).Select(t => t.Text.Trim()));
				// Dropping removed tokens and writing the rest as USFM rebuilds the new verse.
				Assert.Equal("\\v 1 In the start God made the heavens.",
					string.Concat(diff.Where(t => t.Op != DiffTokenOps.Remove).Select(t => t.ToUsfm(false, true))));
			}
		}

		[Fact]
		public void ChangesTableAppliesRulesWithAndWithoutContext()
		{
			string path = Path.Combine(Path.GetTempPath(), "changes" + System.Guid.NewGuid().ToString("N") + ".txt");
			// The table has a comment line, a plain rule, and a rule limited by an "in" regex
			// context to \nd spans with a trailing comment.
			File.WriteAllText(path, "# spelling\r\n\"colour\" > \"color\"\r\nin \"\\\\nd [^\\\\]*\" : \"Lord\" > \"LORD\"  # only in \\nd\r\n");
			try
			{
				var mapper = new TextMapper();
				List<RegexReplacement> rules = mapper.ReadMap(path, Encoding.UTF8);

				// The comment line gives no rule, so two rules are read.
				Assert.Equal(2, rules.Count);
				Assert.False(mapper.errorsEncountered);
				// Turning "color" back into "colour" isolates the second rule: "Lord" changes only
				// inside \nd, not in "Lord's".
				Assert.Equal("The Lord's colour is \\nd LORD\\nd*.", mapper.MapText(rules, "The Lord's colour is \\nd Lord\\nd*.")
					.Replace("color", "colour"));
				Assert.Equal("The Lord's color is \\nd LORD\\nd*.", mapper.MapText(rules, "The Lord's colour is \\nd Lord\\nd*."));
			}
			finally
			{
				// The temporary table is deleted even if an assertion fails.
				File.Delete(path);
			}
		}

		[Fact]
		public void GlossaryEntriesAreAddedReplacedRemovedAndSavedSorted()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				int glo = Canon.BookIdToNumber("GLO");
				// Entries are put in out of order, Zebra before Apple.
				scrText.PutText(glo, 0, false, "\\id GLO\r\n\\p \\k Zebra\\k* A striped animal.\r\n\\p \\k Apple\\k* A fruit.\r\n", null);

				var glossary = new GlossaryParser(scrText);
				// Keywords come back sorted.
				Assert.Equal(new[] { "Apple", "Zebra" }, glossary.AllKeywords);
				glossary.AddOrReplaceEntry("Mango", "A tropical fruit.");
				glossary.AddOrReplaceEntry("Apple", "A red fruit.");
				// The lowercase "zebra" still removes "Zebra", so keyword lookup ignores case, as
				// GetDefinition("apple") shows too.
				glossary.RemoveEntry("zebra");
				glossary.Save();

				string book = scrText.GetText(new VerseRef(glo, 1, 0, scrText.Settings.Versification), false, false);
				Assert.DoesNotContain("Zebra", book);
				// Saving writes the entries after the \id line in keyword order.
				Assert.True(book.IndexOf("\\id GLO") < book.IndexOf("\\k Apple\\k*"));
				Assert.True(book.IndexOf("\\k Apple\\k*") < book.IndexOf("\\k Mango\\k*"));
				var reread = new GlossaryParser(scrText);
				Assert.Equal(new[] { "Apple", "Mango" }, reread.AllKeywords);
				Assert.Equal("A red fruit.", reread.GetDefinition("apple").Trim());
			}
		}
	}
}
