/*
 * Tests in-place edits to a tokenized verse and the parts that support them. These include
 * inserting notes and headings next to words, before paragraph markers or at a character
 * selection, mapping a selection onto the verse's words, and comparing words loosely. Other tests
 * cover per-verse status files for derived translations and parallel passages, which compare
 * stored text with current text, plus simplified-UI files and project option lookups. Each project
 * test opens a fresh TestProject and edits its token list in place.
 */
using System.Collections.Generic;
using System.IO;
using Paratext.Data;
using Paratext.Data.DerivedTranslation;
using Paratext.Data.CMS;
using Paratext.Data.ParallelPassages;
using Paratext.Data.SafeMode;
using Paratext.Data.StudyBible;
using Paratext.Data.Users;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.StudyBible
{
	[Collection("ProjectModel")]
	public class VerseModifierTests
	{
		private const string Verse = "\\v 1 In the beginning God created. \\q1 The earth was empty.";

		/// <summary>
		/// Tokenizes with the project's default stylesheet; callers edit the returned list in
		/// place.
		/// </summary>
		private static List<UsfmToken> Tokens(ScrText scrText, string usfm) =>
			UsfmToken.Tokenize(scrText.DefaultStylesheet, usfm, false);

		/// <summary>
		/// Spaces are regularized so expected strings don't depend on how the inserted text was
		/// spaced.
		/// </summary>
		private static string Usfm(List<UsfmToken> tokens) => UsfmToken.RegularizeSpaces(UsfmToken.ToUsfm(tokens));

		[Fact]
		public void InsertsAtWordSelectionBeforeParagraphAndAtEnd()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				List<UsfmToken> tokens = Tokens(scrText, Verse);
				// With the word as the first text, the note goes after "beginning"; with it as the
				// second, the next insert goes before "God", as the expected USFM shows.
				Assert.True(UsfmVerseModifier.Insert(scrText, tokens, "beginning", null, "\\f + \\ft a\\f*"));
				Assert.True(UsfmVerseModifier.Insert(scrText, tokens, null, "God", "\\ef - \\ft b\\ef*"));
				Assert.True(UsfmVerseModifier.InsertBeforeParaMarker(scrText, tokens, "q1", "\\s Heading"));
				Assert.True(UsfmVerseModifier.InsertAtEnd(scrText, tokens, "\\ef - \\ft c\\ef*"));
				// A word not in the verse gives false and leaves the tokens unchanged; the
				// expected USFM has no note d.
				Assert.False(UsfmVerseModifier.Insert(scrText, tokens, "absent", null, "\\f + \\ft d\\f*"));
				Assert.Equal("\\v 1 In the beginning\\f + \\ft a\\f* \\ef - \\ft b\\ef*God created. \\s Heading" +
					"\\q1 The earth was empty.\\ef - \\ft c\\ef*", Usfm(tokens));

				tokens = Tokens(scrText, Verse);
				// The start offset is counted in the unregularized USFM of the fresh tokens, the
				// text that the before, selected and after strings match.
				int start = UsfmToken.ToUsfm(tokens).IndexOf("God");
				Assert.True(UsfmVerseModifier.InsertAtSelection(scrText, tokens, start, "\\v 1 In the beginning ", "God",
					" created. ", false, "\\ef - \\ft e\\ef*"));
				Assert.StartsWith("\\v 1 In the beginning God\\ef - \\ft e\\ef* created.", Usfm(tokens));
			}
		}

		[Fact]
		public void WordSelectionLinesUpWithVerseWords()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				string usfm = "\\v 1 In the beginning\\f + \\ft a note\\f* God created.";
				// The offset is the index of "God" in USFM that has a footnote before it.
				var selection = new ScriptureSelection(new VerseRef("GEN 1:1"), "God", usfm.IndexOf("God"));
				var wordSelection = new StudyBibleWordSelection(scrText.CharacterCategorizer, scrText.DefaultStylesheet,
					usfm, selection);

				// Footnote text is left out of the verse words, and the offset is measured in
				// those words: "In the beginning " is 17 characters.
				Assert.Equal(new[] { "In", "the", "beginning", "God", "created." }, wordSelection.VerseWords);
				Assert.Equal("In the beginning ".Length, wordSelection.SelectionOffsetToTextWords);
			}
		}

		[Fact]
		public void WordComparersIgnorePunctuationAndAlefVariants()
		{
			// Trailing punctuation is ignored, but a different word stays different.
			Assert.True(new WordComparerIgnoringPunctuation().Compare("created.", "created"));
			Assert.False(new WordComparerIgnoringPunctuation().Compare("create", "created"));
			var arabic = new ImportQuoteWordComparer(null, null);
			Assert.True(arabic.Compare("أحمد", "احمد"));
			Assert.True(arabic.Compare("أَحمد", "احمد"));
			Assert.True(arabic.Compare("كَتَبَ", "كتب"));
			Assert.False(arabic.Compare("احمد", "أحمد"));

			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				List<UsfmToken> tokens = Tokens(scrText, "\\v 1 قال أحمد كلمة");
				// The verse spells the word with hamza, so the default comparer misses the plain
				// spelling. Inside the using block the import comparer matches it, and disposing
				// it restores a null default.
				Assert.False(UsfmVerseModifier.Insert(scrText, tokens, "احمد", null, "\\f + \\ft a\\f*"));
				using (new UseImportQuoteWordComparer(null, null))
					Assert.True(UsfmVerseModifier.Insert(scrText, tokens, "احمد", null, "\\f + \\ft a\\f*"));
				Assert.Null(StudyBibleUtils.DefaultWordComparer);
				// The note is attached after the verse's own spelling.
				Assert.Contains("أحمد\\f + \\ft a\\f*", UsfmToken.ToUsfm(tokens));
			}
		}

		[Fact]
		public void DerivedVerseFinishedThenOutdatedWhenBaseChanges()
		{
			using (var project = new TestProject())
			{
				var file = DerivedTranslationVerseFile.Get(project.Open());
				var vref = new VerseRef("GEN 1:1", ScrVers.English);
				// Status compares the stored pair with the given texts. Unchanged texts give
				// Finished, a changed base gives Outdated, a changed derived text gives Unfinished
				// and an empty base gives MissingBaseText; with the fourth argument false the
				// result is MismatchedVerses.
				Assert.Equal(TranslationStatus.Unfinished, file.GetStatus(vref, "Derived. ", "Base.", true, true));
				file.MarkFinished(vref, "Derived. ", "Base.");

				Assert.Equal(TranslationStatus.Finished, file.GetStatus(vref, "Derived. ", "Base.", true, true));
				Assert.Equal(TranslationStatus.Outdated, file.GetStatus(vref, "Derived. ", "Base changed.", true, true));
				Assert.Equal(TranslationStatus.Unfinished, file.GetStatus(vref, "Derived changed.", "Base.", true, true));
				Assert.Equal(TranslationStatus.MismatchedVerses, file.GetStatus(vref, "Derived changed.", "Base.", false, true));
				Assert.Equal(TranslationStatus.MissingBaseText, file.GetStatus(vref, "Derived. ", "", true, true));
				Assert.True(TranslationStatus.Outdated.IsUnfinished());
				// Clearing the stored pair returns the verse to Unfinished.
				file.ClearStatus(vref);
				Assert.Equal(TranslationStatus.Unfinished, file.GetStatus(vref, "Derived. ", "Base.", true, true));
			}
		}

		[Fact]
		public void ParallelPassageStateSavedThenOutdatedWhenTextChanges()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				var head = new VerseRef("GEN 1:1", scrText.Settings.Versification);
				var verses = new List<VerseRef> { new VerseRef("EXO 1:1", scrText.Settings.Versification) };
				var statuses = ParallelPassageStatuses.Get(scrText);
				Assert.Equal(PassageStates.Unfinished, statuses.GetPassageState(head, verses));
				// Setting a state writes the file at once, keyed by the head reference and the
				// passage references joined with a semicolon.
				statuses.SetPassageState(head, verses, PassageStates.Finished);
				Assert.Contains("passageKey=\"GEN 1:1;EXO 1:1\"", File.ReadAllText(Path.Combine(project.Dir, ParallelPassageStatuses.fileName)));
				Assert.Equal(PassageStates.Finished, statuses.GetPassageState(head, verses));
				// The state belongs to this exact list of passages; an empty list finds nothing
				// and reads as Unfinished.
				Assert.Equal(PassageStates.Unfinished, statuses.GetPassageState(head, new List<VerseRef>()));

				// After Genesis text changes and the statuses are read again, the stored Finished
				// turns Outdated, and a head in Leviticus reads MissingText.
				scrText.PutText(1, 0, false, TestProject.Genesis.Replace("In the beginning", "At first"), null);
				ParallelPassageStatuses reread = ParallelPassageStatuses.Get(project.Open());
				Assert.Equal(PassageStates.Outdated, reread.GetPassageState(head, verses));
				Assert.Equal(PassageStates.MissingText, reread.GetPassageState(
					new VerseRef("LEV 1:1", scrText.Settings.Versification), verses));
			}
		}

		[Fact]
		public void SimplifiedUiFilesAndCmsOptions()
		{
			using (var project = new TestProject())
			{
				string dir = Path.Combine(project.Folder, SafeModeManagerBase.safeModeDirName);
				Directory.CreateDirectory(dir);
				// Four files are written; only the three whose names start SimplifiedUi_ are
				// counted.
				foreach (string file in new[] { "SimplifiedUi_Ann.xml", "SimplifiedUi_JoAnn.xml", "SimplifiedUi_Bob.xml", "Other.xml" })
					File.WriteAllText(Path.Combine(dir, file), "<x/>");

				Assert.Equal(3, new List<string>(SafeModeManagerBase.GetAllFiles()).Count);
				// The user's own file is not sent. JoAnn's is, though that name ends in Ann, so
				// matching is on the whole name.
				var toSend = new List<string>(SafeModeManagerBase.GetSimplifiedMenusToBeSent(new ParatextUser("Ann", false)));
				toSend.Sort();
				Assert.Equal(new[] { "SimplifiedUi_Bob.xml", "SimplifiedUi_JoAnn.xml" }, toSend.ConvertAll(Path.GetFileName));

				ScrText scrText = project.Open();
				// Stored values are trimmed; the null-value marker reads as an empty string,
				// err_Option reads its default though a value is stored, and a missing setting
				// reads the default.
				scrText.Settings.SetSetting("Option", " Value ");
				scrText.Settings.SetSetting("Cleared", CMSOption.nullValue);
				scrText.Settings.SetSetting("err_Option", "Stored");
				Assert.Equal("Value", new CMSOption("Option", "", "", "Default").GetValue(scrText));
				Assert.Equal("", new CMSOption("Cleared", "", "", "Default").GetValue(scrText));
				Assert.Equal("Default", new CMSOption("err_Option", "", "", "Default").GetValue(scrText));
				Assert.Equal("Yes", new CMSOption("Missing", "", "", "Yes").GetValue(scrText));
			}
		}
	}
}
