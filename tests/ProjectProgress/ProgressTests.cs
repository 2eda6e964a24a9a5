/*
 * Exercises a test project's progress plan. Stages and tasks are built, saved and read back,
 * completion is recorded per chapter, and effort totals are derived from verse counts and per-task
 * rates. PlanRuth is the common setup: it puts a by-chapter Drafting stage ahead of a by-book
 * Review stage, with Ruth as the only planned book, and most tests then drive ProjectProgressInfo
 * from there. Later tests cover assigning users to books and chapters, check descriptions and
 * permissions, translation priorities, and the minimum version a plan needs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Paratext.Data;
using Paratext.Data.Filters;
using Paratext.Data.ProjectProgress;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;
using Tests.ProjectModel;
using Xunit;

namespace Tests.ProjectProgress
{
	[Collection("ProjectModel")]
	public class ProgressTests
	{
		private const int Ruth = 8; // chapters of 22, 23, 18 and 22 verses (85)

		/// <summary>
		/// Builds a stage with an English name and one task, added at index 0 with an English name.
		/// </summary>
		private static Stage NewStage(string name, Enum<TaskType> taskType, string taskName)
		{
			var stage = new Stage();
			stage.Names["en"] = name;
			stage.AddTask(taskType, taskName, "en", 0);
			return stage;
		}

		/// <summary>A plan of Ruth: Drafting (a by-chapter task) then Review (a by-book task).</summary>
		private static ProjectProgressInfo PlanRuth(ScrText scrText)
		{
			// The returned plan is the project's own Progress object, so stages and books added
			// here change that project's plan.
			ProjectProgressInfo info = scrText.Progress;
			info.InsertStage(NewStage("Drafting", TaskType.ManualByChapter, "Draft"), 0);
			info.InsertStage(NewStage("Review", TaskType.ManualByBook, "Review"), 1);
			info.AddBooksToProgressPlan(Ruth);
			return info;
		}

		[Fact]
		public void PlanIsSavedAndReadBackAndItsStagesEdited()
		{
			using (var project = new TestProject())
			{
				ProjectProgressInfo info = PlanRuth(project.Open());
				// Ann gets chapters 1 and 2 of Ruth in the Draft task before saving, so the
				// read-back check can look for chapter 2.
				info.Stages[0].Tasks[0].GetOrCreateBookAssignments(Ruth).SetChapterAssignment("Ann", new List<int> { 1, 2 });
				info.Save();
				Assert.True(File.Exists(Path.Combine(project.Dir, ProjectProgressInfo.fileName)));

				ProjectProgressInfo read = project.Open().Progress;
				Assert.Equal(new[] { "Drafting", "Review" }, read.Stages.Select(s => s.BestName));
				Assert.Equal("Draft", read.Stages[0].Tasks[0].BestName);
				Assert.Equal(TaskType.ManualByBook, read.Stages[1].Tasks[0].Type);
				Assert.True(read.PlannedBooks.IsSelected(Ruth));
				Assert.Equal(BookDifficultyLevel.Moderate, read.BookDifficultyMap[Ruth]);
				Assert.True(read.Stages[0].Tasks[0].IsUserAssigned(Ruth, 2, "Ann", 4));

				// Trace: inserting Checking at 2 gives Drafting, Review, Checking; moving index 2
				// to 0 gives Checking, Drafting, Review; removing index 1 drops Drafting and
				// leaves Checking, Review.
				read.InsertStage(NewStage("Checking", TaskType.ManualByBook, "Check"), 2);
				read.MoveStage(2, 0);
				read.RemoveStage(1);
				Assert.Equal(new[] { "Checking", "Review" }, read.Stages.Select(s => s.BestName));
				// These edits are not saved, so the plan reports itself modified.
				Assert.True(read.IsModified);
			}
		}

		[Fact]
		public void CompletedAndTotalEffortPerBookAndStageAndTheTsvSummary()
		{
			using (var project = new TestProject())
			{
				ProjectProgressInfo info = PlanRuth(project.Open());
				Stage drafting = info.Stages[0], review = info.Stages[1];
				// Worked numbers: at 1 on the Draft task, Ruth's 85 verses cost 85 units of
				// effort; at 85 on the Review task the whole book costs 1, so the book's total is
				// 86.
				drafting.Tasks[0].ModerateBooksVPD = 1;   // one day a verse
				review.Tasks[0].ModerateBooksVPD = 85;    // one day for the book
				// Chapters 1 and 2 get revisions at stage 0, so 22 + 23 = 45 verses of drafting
				// count as done.
				info.SetChapterRevision(0, Ruth, 1, "r1");
				info.SetChapterRevision(0, Ruth, 2, "r2");

				var graph = new BarGraphDataSet(info, new SelectedBooks(Ruth), DateTime.Today.AddDays(-1));
				Assert.Equal(45f, graph.GetCompletedEffort("RUT", drafting.Id, true));
				Assert.Equal(45f, graph.GetCompletedEffort("RUT", drafting.Id));
				Assert.Equal(85f, graph.GetTotalEffort("RUT", drafting.Id));
				Assert.Equal(86f, graph.GetTotalEffort("RUT"));
				// Only two of Ruth's four chapters have revisions, so the Drafting status is
				// Partial.
				Assert.Equal(TaskCompleteStatus.Partial, drafting.GetManualTasksStatus(Ruth, 4));

				info.Save();
				// After Save the summary holds a version line, the stage names and a row for Ruth.
				// The row follows from the effort above: 45 completed, 45 of 85 is 52.9 percent,
				// 85 of 86 is 98.83721 percent, no review done gives 0.0, and 1 of 86 is 1.16279
				// percent.
				string[] tsv = File.ReadAllLines(Path.Combine(project.Dir, ReadOnlyProjectProgressInfo.tsvFileName));
				Assert.Equal(new[] { "# version\t1", "# stages\tDrafting\tReview", "RUT\t45\t52.9\t98.83721\t0.0\t1.16279" }, tsv);
			}
		}

		[Fact]
		public void StageCompletionFollowsItsTasksAndPrerequisites()
		{
			using (var project = new TestProject())
			{
				ProjectProgressInfo info = PlanRuth(project.Open());
				Task review = info.Stages[1].Tasks[0];
				// Review is made to wait for Drafting chapter by chapter, which the prerequisite
				// lookups below depend on.
				review.Availability = AvailabilityType.WhenStageIsCompleteByChapter;
				review.PrerequisiteStageId = info.Stages[0].Id;
				// Chapters 1 to 3 are revised at Drafting, leaving chapter 4 open.
				for (int chapter = 1; chapter <= 3; chapter++)
					info.SetChapterRevision(0, Ruth, chapter, "r");
				Assert.True(info.IsCompleteAtStage(0, Ruth, 3));
				Assert.False(info.IsCompleteAtStage(0, Ruth));
				Assert.Same(info.Stages[0], info.Stages[1].GetIncompletePrerequisiteStage(Ruth, info));
				// Three chapters are done, so the verse count is 22 + 23 + 18 = 63.
				Assert.Equal(3, info.CalcCompletedChaptersAndVerses(0, Ruth, null, out int verses));
				Assert.Equal(63, verses);

				// Revising the last chapter completes Drafting for the book, so Review has no
				// incomplete prerequisite left.
				info.SetChapterRevision(0, Ruth, 4, "r");
				Assert.Null(info.Stages[1].GetIncompletePrerequisiteStage(Ruth, info));
				Assert.Equal(TaskCompleteStatus.All, info.Stages[0].GetManualTasksStatus(Ruth, 4));
				Assert.Equal(new[] { info.Stages[0] }, info.Stages[1].GetPrerequisiteStages(info));

				// A stage moved before its prerequisite can't wait for it any more.
				info.MoveStage(1, 0);
				Assert.True(info.FixTaskAvailability(out bool majorChange));
				Assert.True(majorChange);
				Assert.Equal(AvailabilityType.Always, review.Availability);

				// After the move, index 1 holds Drafting, so its chapter revisions are the ones
				// cleared.
				info.ClearStageProgress(info.Stages[1].Id);
				Assert.False(info.IsCompleteAtStage(1, Ruth, 1));
			}
		}

		[Fact]
		public void TasksMoveAcrossStagesAndDifficultyChoosesTheRate()
		{
			using (var project = new TestProject())
			{
				ProjectProgressInfo info = PlanRuth(project.Open());
				// The first task of the first stage moves to the front of the next stage. The out
				// values report where it landed (stage 1, task 0), and the data records that a
				// base-plan task changed stage.
				info.MoveTask(0, 0, false, out int stageIndex, out int taskIndex);
				Assert.Equal((1, 0), (stageIndex, taskIndex));
				Assert.Equal(new[] { "Draft", "Review" }, info.Stages[1].Tasks.Select(t => t.BestName));
				Assert.True(info.Data.BasePlanTaskMovedStage);

				Task draft = info.Stages[1].Tasks[0];
				draft.DifficultBooksVPD = 17;
				info.Stages[1].Tasks[1].DifficultBooksVPD = 85;
				// Marking Ruth Difficult takes it out of the moderate set, so the
				// DifficultBooksVPD values set above become the rates used.
				info.SetBooksAtDifficulty(BookDifficultyLevel.Difficult, new BookSet(Ruth));
				Assert.False(info.Data.ModerateBooks.IsSelected(Ruth));
				var graph = new BarGraphDataSet(info, new SelectedBooks(Ruth), DateTime.MinValue);
				// Worked numbers: 85 / 17 = 5 for Draft plus 85 / 85 = 1 for Review gives 6,
				// compared to three decimal places.
				Assert.Equal(6f, graph.GetTotalEffort("RUT", info.Stages[1].Id), 3); // 85 verses at 17 and at 85 a day
			}
		}

		[Fact]
		public void UsersAreAssignedToBooksAndChapterRanges()
		{
			var byBook = new Task(TaskType.ManualByBook, "Review", "", "en");
			var byChapter = new Task(TaskType.ManualByChapter, "Draft", "", "en");
			// Ann takes Ruth as a whole in the by-book task; Bob takes chapters 2 and 3 in the
			// by-chapter task.
			byBook.GetOrCreateBookAssignments(Ruth).SetChapterAssignment("Ann", 4);
			byChapter.GetOrCreateBookAssignments(Ruth).SetChapterAssignment("Bob", new List<int> { 2, 3 });

			Assert.True(byBook.IsUserAssigned(Ruth, 0, "Ann", 4));
			Assert.False(byBook.IsUserAssigned(Ruth, 0, "Bob", 4));
			Assert.True(byChapter.IsUserAssigned(Ruth, 3, "Bob", 4));
			Assert.False(byChapter.IsUserAssigned(Ruth, 1, "Bob", 4));
			// The empty user name yields the chapters nobody holds: of 1 to 4, Bob has 2 and 3,
			// leaving "1, 4".
			Assert.Equal("1, 4", byChapter.GetChapterAssignment(Ruth, "", 4).ChaptersStr);
			// A book priority limited to chapters 3-4 narrows Bob's 2 and 3 down to 3.
			Assert.Equal("3", byChapter.GetChapterAssignment(new BookPriority("RUT") { SelectedChapters = "3-4" }, "Bob", 4).ChaptersStr);
			ChapterAssignment bob = byChapter.GetChapterAssignment(Ruth, "Bob", 4);
			// Setting Chapters to its own value must leave the list unchanged.
			bob.Chapters = bob.Chapters;
			Assert.Equal(new[] { 2, 3 }, bob.Chapters);
			Assert.Throws<ArgumentException>(() => byBook.IsUserAssigned(Ruth, 2, "Ann", 4));
		}

		[Fact]
		public void CheckDescriptionsAndTheUsersAllowedToDoThem()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				var permissions = (ProjectPermissionManager)scrText.Permissions;
				// The first admin user is Ann, as the user list asserted below shows; Bob is a
				// team member and Cid an observer.
				permissions.CreateFirstAdminUser();
				permissions.CreateUser("Bob", UserRoles.TeamMember);
				permissions.CreateUser("Cid", UserRoles.Observer);

				var stage = new Stage();
				Check spelling = stage.AddCheck(TaskType.SpellingNoteCheck);
				Assert.Equal("Spelling Discussion Notes", spelling.GetDescription(scrText));
				Assert.Equal("Back translation (BT) verse check",
					stage.AddCheck(TaskType.BackTranslationChapterVerse, "BT|1234").GetDescription(scrText));
				// The observer Cid is left out of the spelling check's users, while Ann and the
				// team member Bob are included.
				Assert.Equal(new[] { "Ann", "Bob" }, spelling.GetUsersWithPermission(scrText).OrderBy(u => u));
				Assert.False(spelling.UserHasPermission(scrText, "Cid"));
				Assert.False(stage.AddCheck(TaskType.NoteCheck, "1").UserHasPermission(scrText, "Ann"));
				// A basic check with a null check type is rejected.
				Assert.Throws<ArgumentException>(() => new Check(TaskType.BasicCheck, Enum<Paratext.Data.Checking.CheckType>.Null, null));
			}
		}

		[Fact]
		public void TranslationPrioritiesMoveBooksAndAreSaved()
		{
			using (var project = new TestProject())
			{
				ScrText scrText = project.Open();
				TranslationPriorities priorities = TranslationPriorities.Get(scrText);
				var first = new TranslationPriority { DisplayName = "First" };
				first.BookPriorities.Add(new BookPriority("GEN"));
				first.BookPriorities.Add(new BookPriority("EXO"));
				var second = new TranslationPriority { DisplayName = "Second" };
				second.BookPriorities.Add(new BookPriority("RUT") { SelectedChapters = "1-2" });
				// Priorities are added to AllPriorities while UpdateLock is held.
				using (priorities.UpdateLock())
				{
					priorities.AllPriorities.Add(first);
					priorities.AllPriorities.Add(second);
				}
				// Before these moves the first group holds GEN and EXO and the second holds RUT
				// 1-2; the read-back shows that EXO ends up in the second group, ahead of RUT.
				priorities.MoveBookPriority(0, 1, 1, true);
				// Within one group, to the front.
				priorities.MoveBookPriority(1, 1, 1, false);
				priorities.Save();

				// Clearing the project's cached files makes the next Get read the saved file.
				PersistedProjectFile.ClearCacheForProject(scrText);
				List<TranslationPriority> read = TranslationPriorities.Get(project.Open()).AllPriorities;
				Assert.Equal(new[] { "First", "Second" }, read.Select(p => p.DisplayName));
				Assert.Equal(new[] { "GEN" }, read[0].BookPriorities.Select(b => b.ToString()));
				Assert.Equal(new[] { "EXO", "RUT 1-2" }, read[1].BookPriorities.Select(b => b.ToString()));

				var selected = new SelectedBooks(read[1], PassageType.CurrentPriority);
				// Only the second group's books are selected, and EXO is book 2.
				Assert.Equal(new[] { 2, Ruth }, selected.SelectedBookNumbers);
				Dictionary<int, List<int>> chapters = selected.GetChaptersForBook(ScrVers.English);
				Assert.Equal(new[] { 1, 2 }, chapters[Ruth]);
				// A book with no chapter range yields every chapter: 40 for Exodus in English
				// versification.
				Assert.Equal(40, chapters[2].Count);
				var currentBook = new SelectedBooks((BookSet)null, PassageType.CurrentBook);
				// Two SelectedBooks built the same way compare equal, hash included, so the set
				// finds one by the other.
				Assert.Contains(currentBook, new HashSet<SelectedBooks> { new SelectedBooks((BookSet)null, PassageType.CurrentBook) });
			}
		}

		[Fact]
		public void ABookInTwoPrioritiesTakesTheChaptersOfBoth()
		{
			var part = new TranslationPriority();
			part.BookPriorities.Add(new BookPriority("RUT") { SelectedChapters = "1-2" });
			var whole = new TranslationPriority();
			whole.BookPriorities.Add(new BookPriority("RUT"));
			var selected = new SelectedBooks(new List<TranslationPriority> { part, whole }, PassageType.UnsavedCustomSelection);
			// Ruth has chapters 1-2 in one priority and the whole book in the other, so the union
			// is chapters 1 to 4.
			Assert.Equal(new[] { 1, 2, 3, 4 }, selected.GetChaptersForBook(ScrVers.English)[Ruth].OrderBy(c => c));
			var filter = new SelectedPassageFilter(whole.BookPriorities.Concat(part.BookPriorities).ToList());
			// The filter accepts Ruth 4:1 because one of its entries covers the whole book.
			Assert.True(filter.Accept(new VerseRef(Ruth, 4, 1, ScrVers.English)));
		}

		[Fact]
		public void StandardPlanIsReadFromXmlWithItsMinimumRequiredVersion()
		{
			// Two stages: s2's task waits for s1 chapter by chapter, and s2 carries one optional
			// check.
			const string xml = "<ProgressInfo><Stages>" +
				"<Stage id='s1'><Task id='t1'><Type>ManualByChapter</Type></Task></Stage>" +
				"<Stage id='s2'><Task id='t2'><Type>Manual</Type><Availability>WhenStageIsCompleteByChapter</Availability>" +
				"<PrerequisiteStageId>s1</PrerequisiteStageId></Task><OptionalCheck><Type>PassageCheck</Type></OptionalCheck></Stage>" +
				"</Stages></ProgressInfo>";
			// The plan version comes from the file name: "2.1" here gives 2.1, while "Plan.xml" at
			// the end gives 1.0.
			ProjectProgressData plan = ProjectProgressData.DeserializeStandardPlan("Standard plan 2.1.xml", xml);
			Assert.Equal(new Version(2, 1), plan.PlanVersion);
			Assert.Equal(2, plan.StageCount);
			Assert.Single(plan.Stages[1].OptionalChecks);
			// The by-chapter availability on t2 sets the minimum; the steps below change t2 and
			// the minimum follows, up to the future version once a new field is added.
			Assert.Equal(ParatextInfo.MinParatextVersionSupportingStageByChapter, plan.GetMinimumRequiredVersion());

			Task t2 = plan.Stages[1].Tasks[0];
			// t2 is the only task of its stage, and so its first.
			t2.Availability = AvailabilityType.AfterPreviousTaskForBook;
			Assert.Equal(ParatextInfo.MinParatextVersionSupportingFirstTaskDependingOnPreviousStage, plan.GetMinimumRequiredVersion());
			t2.Availability = AvailabilityType.Always;
			Assert.Equal(ParatextInfo.MinSupportedParatextDataVersion, plan.GetMinimumRequiredVersion());
			t2.Fields.Add(new TaskField("New", true, "x"));
			Assert.Equal(ParatextInfo.FutureParatextVersion, plan.GetMinimumRequiredVersion());
			Assert.Equal(new Version(1, 0), ProjectProgressData.DeserializeStandardPlan("Plan.xml", xml).PlanVersion);
		}
	}
}
