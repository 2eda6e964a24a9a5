/*
 * Tests for study-bible additions. Each test builds a fresh StudyBibleProject, opens the additions
 * ScrText and records UsfmModify additions, either through StudyBibleOperations or by handing them
 * straight to the merger. It then checks the USFM that comes out of StudyBibleMergedUsfmProvider,
 * MergedStudyBible, VersionedText or UsfmModifier against the base Genesis. Additions are built by
 * one helper that gives each a new Guid, so no two additions in a test share an id.
 */
using System;
using System.Collections.Generic;
using Paratext.Data;
using Paratext.Data.Repository;
using Paratext.Data.StudyBible;
using PtxUtils;
using SIL.Scripture;
using Xunit;

namespace Tests.StudyBible
{
	/// <summary>
	/// The shared collection keeps these tests from running in parallel with the other project
	/// model tests, since ScrTextCollection.Initialize sets static state.
	/// </summary>
	[Collection("ProjectModel")]
	public class StudyBibleTests
	{
		/// <summary>
		/// The reference and marker tie paragraph and note additions to a place. The before and
		/// after contexts tie word additions to text around the insertion point. Unused parts stay
		/// null.
		/// </summary>
		private static UsfmModify Addition(ModificationType type, string reference, string usfm,
			Enum<AttachmentType> attachment, string marker = null, string before = null, string after = null)
		{
			return new UsfmModify
			{
				Guid = Guid.NewGuid().ToString(), Type = type, UsfmContent = usfm,
				Attachment = new UsfmAttachment { Type = attachment, Reference = reference, UsfmMarker = marker,
					ContextBefore = before, ContextAfter = after }
			};
		}

		[Fact]
		public void MergedChapterHasAddedSidebarAndReplacedNote()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText sba = project.Open();
				// A sidebar tied to the q1 paragraph of GEN 1:2; the assertions below show it is
				// inserted just before that paragraph.
				sba.StudyBibleOperations.AddAddition(Addition(ModificationType.AddSidebar, "GEN 1:2",
					"\\esb \\p Sidebar text. \\esbe", AttachmentType.Paragraph, marker: "q1"));
				// Tied to the f note of GEN 1:1, so the note's content is swapped and "old note"
				// disappears.
				sba.StudyBibleOperations.AddAddition(Addition(ModificationType.ReplaceNote, "GEN 1:1",
					"\\f + \\ft new note\\f*", AttachmentType.Note, marker: "f"));
				// ContextBefore "God" places the study note right after the word God, before "
				// created".
				sba.StudyBibleOperations.AddAddition(Addition(ModificationType.AddUsfm, "GEN 1:1",
					"\\ef - \\ft study note\\ef*", AttachmentType.Word, before: "God"));

				// Verse 0 of chapter 1 asks for the chapter; the assertion that \c 2 is absent
				// shows only chapter 1 comes back.
				string chapter = StudyBibleMergedUsfmProvider.Get(sba).GetText(new VerseRef(1, 1, 0), true, true);

				Assert.Contains("\\v 1 In the beginning\\f + \\ft new note\\f* God\\ef - \\ft study note\\ef* created.", chapter);
				Assert.DoesNotContain("old note", chapter);
				// Each sidebar marker gets its own line in the merged text.
				Assert.Contains("empty.\r\n\\esb\r\n\\p Sidebar text.\r\n\\esbe\r\n\\q1 It was dark.", chapter);
				Assert.DoesNotContain("\\c 2", chapter);
				// Both ways of getting the merged text must agree exactly.
				Assert.Equal(chapter, new MergedStudyBible(sba).GetText(new VerseRef(1, 1, 0), true, true));
			}
		}

		[Fact]
		public void BaseBookAtRevision_HasThatRevisionsAdditions()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText sba = project.Open();
				sba.StudyBibleOperations.AddAddition(Addition(ModificationType.AddUsfm, "GEN 1:2", "\\ef - \\ft y\\ef*", AttachmentType.VerseEnd));
				var versionedText = new VersionedText(sba);
				versionedText.Commit("Addition", true, false);
				// A log limit of 1 gives only the newest revision, which is the commit just made,
				// so its text must carry that revision's addition.
				string chapter = versionedText.GetVersion(Hg.Default.GetLogWithLimit(project.Dir, 1)[0].Id, true).GetText(new VerseRef(1, 1, 0), true, true);
				Assert.Contains("\\ef - \\ft y\\ef*", chapter);
			}
		}

		[Fact]
		public void AdditionAddedAfterChapterWasReadShowsInMergedChapter()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText sba = project.Open();
				// The provider is taken before the addition exists; the second read shows it does
				// not keep a stale merge.
				StudyBibleMergedUsfmProvider provider = StudyBibleMergedUsfmProvider.Get(sba);
				Assert.DoesNotContain("study note", provider.GetText(new VerseRef(1, 1, 0), true, true));
				sba.StudyBibleOperations.AddAddition(Addition(ModificationType.AddUsfm, "GEN 1:1",
					"\\ef - \\ft study note\\ef*", AttachmentType.VerseEnd));
				Assert.Contains("study note", provider.GetText(new VerseRef(1, 1, 0), true, true));
			}
		}

		[Fact]
		public void MergedTextTakesIdAndStylesheetOfAdditionsProject()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText sba = project.Open();
				var merged = new MergedStudyBible(sba);
				Assert.Equal(sba.Guid, merged.Guid);
				// Same, not Equal: the merged text must use the very stylesheet object of the
				// additions project.
				Assert.Same(sba.DefaultStylesheet, merged.DefaultStylesheet);
			}
		}

		[Fact]
		public void HiddenParagraphAndNoteAndAddedParagraphMarkedForFind()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText sba = project.Open();
				var additions = new List<UsfmModify>
				{
					Addition(ModificationType.HideParagraph, "GEN 1:2", null, AttachmentType.Paragraph, marker: "q1"),
					Addition(ModificationType.HideNote, "GEN 1:1", null, AttachmentType.Note, marker: "f"),
					Addition(ModificationType.AddParagraph, "GEN 2:0", "\\s Heading", AttachmentType.Paragraph, marker: "p")
				};

				// The additions are passed in directly rather than saved. The last flag requests
				// find marking, which wraps added text in \_ADDBEG_ and \_ADDEND_.
				string book = StudyBibleMergedUsfmProvider.GetMergedText(sba, StudyBibleProject.Genesis, additions, 1,
					false, false, true);

				Assert.Contains("\\v 1 In the beginning God created.", book);
				// The hidden q1 paragraph "It was dark." is gone, and the heading tied to GEN 2:0
				// lands after \c 2 and before its \p.
				Assert.Contains("\\v 2 The earth was empty.\r\n\\c 2 \\_ADDBEG_\r\n\\s Heading\\_ADDEND_\r\n\\p", book);
			}
		}

		[Fact]
		public void FailureEventReportsAdditionThatCannotBePlaced()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText sba = project.Open();
				// The context "absent" is not in GEN 1:2, so this word addition has no place to
				// go.
				UsfmModify lost = Addition(ModificationType.AddUsfm, "GEN 1:2", "\\ef - \\ft x\\ef*", AttachmentType.Word, before: "absent");
				UsfmModify placed = Addition(ModificationType.AddUsfm, "GEN 1:2", "\\ef - \\ft y\\ef*", AttachmentType.VerseEnd);
				var modifier = new UsfmModifier(sba, new[] { lost, placed }) { AddUsfm = true };
				// With no Failure handler, an unplaceable addition makes Apply throw.
				Assert.Throws<InvalidOperationException>(() => modifier.Apply(StudyBibleProject.Genesis, 1, false));

				var failed = new List<UsfmModify>();
				// Setting handled lets Apply skip the failed addition and go on; the tokens passed
				// are those of the verse where placement failed.
				modifier.Failure += (UsfmModify modify, VerseTokens tokens, string error, ref bool handled, ref bool success) =>
				{
					failed.Add(modify);
					Assert.Equal(2, tokens.VerseRef.VerseNum);
					handled = true;
				};
				string usfm = modifier.Apply(StudyBibleProject.Genesis, 1, false);

				Assert.Equal(new[] { lost }, failed);
				// GEN 1:2 ends with the q1 line, so a verse-end addition follows "It was dark.".
				Assert.Contains("It was dark. \\ef - \\ft y\\ef*", usfm);
				// Only the placed addition is kept by the filter; the lost one is left out.
				Assert.Single(modifier.GetFilteredAdditions(1, 1), placed);
			}
		}

		[Fact]
		public void AdditionsAreSavedFoundAndRemoved()
		{
			using (var project = new StudyBibleProject())
			{
				ScrText sba = project.Open();
				UsfmModify connected = Addition(ModificationType.AddUsfm, "GEN 1:1", "\\ef - \\ft a\\ef*", AttachmentType.VerseEnd);
				UsfmModify disconnected = Addition(ModificationType.AddUsfm, "GEN 1:2", "\\ef - \\ft b\\ef*", AttachmentType.VerseEnd);
				disconnected.Attachment.Disconnected = true;
				sba.StudyBibleOperations.AddAddition(connected);
				sba.StudyBibleOperations.AddAddition(disconnected);

				// A new ScrText reads the additions back from disk. Connected and disconnected
				// ones come back in separate lists.
				StudyBibleOperations reread = project.Open().StudyBibleOperations;
				Assert.Equal(new[] { connected }, reread.ConnectedAdditions);
				Assert.Equal(new[] { disconnected }, reread.CachedGlobalDisconnects);
				UsfmModify found = reread.FindById(connected.Guid);
				Assert.Equal(connected, found);

				// DeepClone(true) keeps the Guid, so the edited copy replaces the addition under
				// the same id; DeepClone(false) gives a new Guid.
				UsfmModify edited = found.DeepClone(true);
				edited.UsfmContent = "\\ef - \\ft c\\ef*";
				// Removing marks the old object Deleted; the reopened project then finds the
				// edited content under the original Guid.
				reread.RemoveAddition(found);
				reread.AddAddition(edited);
				Assert.True(found.Deleted);
				Assert.NotEqual(connected.Guid, found.DeepClone(false).Guid);
				Assert.Equal("\\ef - \\ft c\\ef*", project.Open().StudyBibleOperations.FindById(connected.Guid).UsfmContent);
			}
		}
	}
}
