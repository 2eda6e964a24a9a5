using System;
using System.Collections.Generic;
using System.Linq;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A project's progress plan (its stages and tasks) with the completion, effort and difficulty
	/// worked out from it, and the edits of the plan. This class keeps the data in memory only;
	/// <see cref="ProjectProgressInfo"/> reads and saves it and makes the edits under its lock.
	/// </summary>
	public class ReadOnlyProjectProgressInfo
	{
		/// <summary>The name of the summary written beside ProjectProgress.xml.</summary>
		public const string tsvFileName = "ProjectProgress.tsv";

		private ProjectProgressData data;

		/// <summary>
		/// Progress information of the project; when loadData is set, the plan is read from the
		/// project's ProjectProgress.xml (an empty plan when there is none).
		/// </summary>
		public ReadOnlyProjectProgressInfo(ScrText scrText, bool loadData)
		{
			ScrText = scrText;
			if (loadData)
				data = scrText.FileManager.GetXml<ProjectProgressData>(ProjectProgressInfo.fileName) ??
					new ProjectProgressData(new Version(1, 0));
		}

		#region Data
		/// <summary>The project.</summary>
		public ScrText ScrText { get; }

		/// <summary>The plan and its progress.</summary>
		public virtual ProjectProgressData Data
		{
			get => data;
			set => data = value;
		}

		/// <summary>The stages of the plan.</summary>
		public List<Stage> Stages => Data.Stages;

		/// <summary>The number of stages of the plan.</summary>
		public int StageCount => Data.StageCount;

		/// <summary>The books the plan is for.</summary>
		public virtual BookSet PlannedBooks
		{
			get => Data.PlannedBooks;
			set => Data.PlannedBooks = value;
		}

		/// <summary>The difficulty level of each book that has one.</summary>
		public Dictionary<int, BookDifficultyLevel> BookDifficultyMap
		{
			get
			{
				var map = new Dictionary<int, BookDifficultyLevel>();
				foreach (BookDifficultyLevel level in Enum.GetValues(typeof(BookDifficultyLevel)))
					foreach (int bookNum in GetBooksAtDifficulty(level).SelectedBookNumbers)
						map[bookNum] = level;
				return map;
			}
		}

		/// <summary>Whether the data was changed and not saved; in-memory data is never saved.</summary>
		public virtual bool IsModified => false;

		/// <summary>Throws away unsaved changes; in-memory data has nothing to go back to.</summary>
		public virtual void CancelChanges()
		{
		}

		/// <summary>A lock to hold while changing the data; in-memory data needs none.</summary>
		public virtual PersistedFileLock UpdateLock(bool assumeDataModified = true)
		{
			return new ProgressInfoLock();
		}

		/// <summary>Saves the data; in-memory data can't be saved.</summary>
		public virtual void Save(HashSet<string> newTasks = null)
		{
			throw new NotSupportedException("Progress information read without its file can't be saved");
		}
		#endregion

		#region Stages and tasks
		/// <summary>The stage at the given index.</summary>
		public Stage GetStage(int stageIndex)
		{
			return Stages[stageIndex];
		}

		/// <summary>The index of the stage with the given id, or -1.</summary>
		public int GetStageIndex(string stageId)
		{
			return Stages.FindIndex(s => s.Id == stageId);
		}

		/// <summary>The index of the stage holding the task or check with the given id, or -1.</summary>
		public int GetStageIndexForTask(string taskId)
		{
			return Stages.FindIndex(s => s.TasksAndChecks.Any(t => t.Id == taskId));
		}

		/// <summary>Inserts a stage at the given index.</summary>
		public virtual void InsertStage(Stage stage, int insertIndex)
		{
			Stages.Insert(insertIndex, stage);
		}

		/// <summary>Removes the stage at the given index.</summary>
		public virtual void RemoveStage(int stageIndex)
		{
			Stages.RemoveAt(stageIndex);
		}

		/// <summary>Moves a stage so that it ends up at index toIndex.</summary>
		public virtual void MoveStage(int fromIndex, int toIndex)
		{
			Stage stage = Stages[fromIndex];
			Stages.RemoveAt(fromIndex);
			Stages.Insert(toIndex, stage);
		}

		/// <summary>Moves all the tasks and checks of srcStage to the end of destStage.</summary>
		public virtual void MoveTaskAndChecks(Stage srcStage, Stage destStage)
		{
			destStage.Tasks.AddRange(srcStage.Tasks);
			destStage.Checks.AddRange(srcStage.Checks);
			srcStage.Tasks.Clear();
			srcStage.Checks.Clear();
		}

		/// <summary>
		/// Moves a task one place up or down; from the first or last place of its stage it goes to the
		/// end of the stage before or the start of the stage after. Gives where the task is now.
		/// </summary>
		public virtual void MoveTask(int stageIndex, int taskIndex, bool upward, out int newStageIndex,
			out int newTaskIndex)
		{
			Stage stage = Stages[stageIndex];
			newStageIndex = stageIndex;
			newTaskIndex = taskIndex;
			if (upward ? taskIndex > 0 : taskIndex < stage.Tasks.Count - 1)
			{
				stage.MoveTask(taskIndex, upward);
				newTaskIndex = taskIndex + (upward ? -1 : 1);
				return;
			}

			int destIndex = stageIndex + (upward ? -1 : 1);
			if (destIndex < 0 || destIndex >= StageCount)
				return;
			Task task = stage.Tasks[taskIndex];
			stage.RemoveTask(task);
			Stage destStage = Stages[destIndex];
			newTaskIndex = upward ? destStage.Tasks.Count : 0;
			destStage.Tasks.Insert(newTaskIndex, task);
			newStageIndex = destIndex;
			Data.BasePlanTaskMovedStage = true;
		}

		/// <summary>
		/// Replaces this plan by a copy of another plan (without its progress); the tasks to keep give
		/// their status and assignments to the tasks of the same id. The books and their difficulty
		/// stay.
		/// </summary>
		public virtual void CopyPlan(ProjectProgressData otherPlanData, List<Task> tasksToKeep)
		{
			ProjectProgressData copy = otherPlanData.Clone();
			foreach (Task task in copy.Stages.SelectMany(s => s.Tasks))
			{
				Task kept = tasksToKeep?.Find(t => t.Id == task.Id);
				if (kept == null)
					continue;
				task.TaskStatus.AddRange(kept.TaskStatus);
				task.BookAssignments.AddRange(kept.BookAssignments);
			}
			copy.PlannedBooks = Data.PlannedBooks;
			copy.EasiestBooks = Data.EasiestBooks;
			copy.EasyBooks = Data.EasyBooks;
			copy.ModerateBooks = Data.ModerateBooks;
			copy.DifficultBooks = Data.DifficultBooks;
			Data = copy;
		}

		/// <summary>
		/// Adds copies (without progress) of the selected tasks of another plan that this plan lacks,
		/// each into the stage of the same id; a missing stage is added (empty) at its place in the
		/// other plan.
		/// </summary>
		public virtual void AddTasksToPlan(ProjectProgressData sourcePlan, List<Task> selectedTasks)
		{
			foreach (Task task in selectedTasks)
			{
				int srcIndex = sourcePlan.Stages.FindIndex(s => s.Tasks.Any(t => t.Id == task.Id));
				if (srcIndex < 0 || GetStageIndexForTask(task.Id) >= 0)
					continue;
				Stage srcStage = sourcePlan.Stages[srcIndex];
				int destIndex = GetStageIndex(srcStage.Id);
				if (destIndex < 0)
				{
					var newStage = (Stage)srcStage.Clone();
					newStage.Tasks.Clear();
					newStage.Checks.Clear();
					newStage.OptionalChecks.Clear();
					newStage.StageBookStatus.Clear();
					destIndex = Math.Min(srcIndex, StageCount);
					Stages.Insert(destIndex, newStage);
				}
				Stage destStage = Stages[destIndex];
				Task copy = Memento.Clone(task);
				copy.TaskStatus.Clear();
				copy.BookAssignments.Clear();
				destStage.Tasks.Insert(Math.Min(srcStage.GetTaskIndex(task.Id), destStage.Tasks.Count), copy);
			}
		}

		/// <summary>
		/// Mends task availabilities the plan can't meet: a task waiting for a stage that isn't an
		/// earlier one (a major change), or the plan's first task waiting for a previous task. Such
		/// tasks become available at any time. True when anything changed.
		/// </summary>
		public virtual bool FixTaskAvailability(out bool majorChange)
		{
			bool changed = false;
			majorChange = false;
			for (int stageIndex = 0; stageIndex < StageCount; stageIndex++)
			{
				List<Task> tasks = Stages[stageIndex].Tasks;
				for (int taskIndex = 0; taskIndex < tasks.Count; taskIndex++)
				{
					Task task = tasks[taskIndex];
					bool fix;
					if (task.Availability.DependsOnStage())
					{
						int prerequisiteIndex = GetStageIndex(task.PrerequisiteStageId);
						fix = prerequisiteIndex < 0 || prerequisiteIndex >= stageIndex;
						majorChange |= fix;
					}
					else
					{
						fix = stageIndex == 0 && taskIndex == 0 &&
							(task.Availability == AvailabilityType.AfterPreviousTaskForBook ||
							task.Availability == AvailabilityType.AfterPreviousTaskForChapter);
					}
					if (fix)
					{
						task.Availability = AvailabilityType.Always;
						task.PrerequisiteStageId = null;
						changed = true;
					}
				}
			}
			return changed;
		}
		#endregion

		#region Books and difficulty
		/// <summary>
		/// Adds the specified books to the progress plan (at moderate difficulty unless they have one).
		/// </summary>
		public virtual void AddBooksToProgressPlan(params int[] bookNumsToAdd)
		{
			foreach (int bookNum in bookNumsToAdd)
				PlannedBooks.Add(bookNum);
			EnsureDifficultyLevelsSet();
		}

		/// <summary>
		/// Makes the given books the books at the given difficulty level, taking them from the other
		/// levels; books left without a level are planned at moderate difficulty.
		/// </summary>
		public virtual void SetBooksAtDifficulty(BookDifficultyLevel level, BookSet newBookSet)
		{
			foreach (BookDifficultyLevel otherLevel in Enum.GetValues(typeof(BookDifficultyLevel)))
			{
				BookSet books = GetBooksAtDifficulty(otherLevel);
				foreach (int bookNum in books.SelectedBookNumbers)
					if (newBookSet.IsSelected(bookNum) != (otherLevel == level))
						books.Remove(bookNum);
			}
			foreach (int bookNum in newBookSet.SelectedBookNumbers)
				GetBooksAtDifficulty(level).Add(bookNum);
			EnsureDifficultyLevelsSet();
		}

		/// <summary>
		/// Gives each planned book without a difficulty level the moderate level. True when any book
		/// got one.
		/// </summary>
		protected virtual bool EnsureDifficultyLevelsSet()
		{
			Dictionary<int, BookDifficultyLevel> map = BookDifficultyMap;
			bool changed = false;
			foreach (int bookNum in PlannedBooks.SelectedBookNumbers)
			{
				if (map.ContainsKey(bookNum))
					continue;
				Data.ModerateBooks.Add(bookNum);
				changed = true;
			}
			return changed;
		}

		private BookSet GetBooksAtDifficulty(BookDifficultyLevel level)
		{
			switch (level)
			{
				case BookDifficultyLevel.Easiest: return Data.EasiestBooks;
				case BookDifficultyLevel.Easy: return Data.EasyBooks;
				case BookDifficultyLevel.Moderate: return Data.ModerateBooks;
				default: return Data.DifficultBooks;
			}
		}

		/// <summary>
		/// The effort (in days) the stage takes for the book: its tasks' verses over their rates for
		/// the book's difficulty.
		/// </summary>
		public float GetCalculatedDifficultyForStage(int bookNum, int stageIndex)
		{
			var graphData = new BarGraphDataSet(this, new SelectedBooks(bookNum), DateTime.MinValue);
			return graphData.GetTotalEffort(Canon.BookNumberToId(bookNum), Stages[stageIndex].Id);
		}
		#endregion

		#region Completion
		/// <summary>
		/// True when every by-book and by-chapter task of the stage is done for the book, or, when a
		/// chapter is given, for that chapter (by-book tasks for the whole book).
		/// </summary>
		public bool IsCompleteAtStage(int stageIndex, int bookNum, int chapterNum = 0)
		{
			int lastChapter = ScrText.GetLastChapterEditableByAnyUser(bookNum);
			foreach (Task task in Stages[stageIndex].Tasks)
			{
				if (task.Type == TaskType.ManualByBook && !task.IsComplete(bookNum))
					return false;
				if (task.Type == TaskType.ManualByChapter && (chapterNum > 0 ?
					!task.GetCompletedChapters(bookNum, lastChapter).Contains(chapterNum) :
					!task.IsCompleteForAllChapters(bookNum, lastChapter)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The number of the given chapters (null: all the book's chapters) complete at the stage,
		/// and the number of verses in them.
		/// </summary>
		public int CalcCompletedChaptersAndVerses(int stageIndex, int bookNum, List<int> chapters, out int verses)
		{
			ScrVers versification = ScrText.Settings.Versification;
			chapters = chapters ?? Enumerable.Range(1, ScrText.GetLastChapterEditableByAnyUser(bookNum)).ToList();
			int completedChapters = 0;
			verses = 0;
			foreach (int chapterNum in chapters)
			{
				if (!IsCompleteAtStage(stageIndex, bookNum, chapterNum))
					continue;
				completedChapters++;
				verses += versification.GetLastVerse(bookNum, chapterNum);
			}
			return completedChapters;
		}

		/// <summary>
		/// Records that the chapter is done at the stage at the given revision: each by-chapter task
		/// of the stage is marked complete for it, with the revision as its status.
		/// </summary>
		public virtual void SetChapterRevision(int stageIndex, int bookNum, int chapterNum, string revisionId)
		{
			foreach (Task task in Stages[stageIndex].Tasks.Where(t => t.Type == TaskType.ManualByChapter))
				task.SetStatus(bookNum, chapterNum, revisionId, true, DateTimeOffset.Now);
		}

		/// <summary>
		/// Clears the progress (the task status and the book status) of the given stage.
		/// </summary>
		public virtual void ClearStageProgress(string stageId)
		{
			Stage stage = Stages.Find(s => s.Id == stageId);
			lock (stage.StageBookStatus)
				stage.StageBookStatus.Clear();
			foreach (Task task in stage.Tasks)
			{
				task.TaskStatus.Clear();
				task.TaskStatusMap.Clear();
			}
		}

		/// <summary>
		/// Writes the book's status at the stage to result: "n-c" for task n of the stage done for
		/// chapter c (c = 0 for a by-book task), or no list at all when the whole stage is done.
		/// </summary>
		protected virtual void FillChapterStatus(StageBookStatus result, int lastChapter, Stage stage)
		{
			var entries = new List<string>();
			bool allDone = true;
			for (int n = 0; n < stage.Tasks.Count; n++)
			{
				Task task = stage.Tasks[n];
				if (task.Type == TaskType.ManualByBook)
				{
					if (task.IsComplete(result.BookNum))
						entries.Add(n + "-0");
					else
						allDone = false;
				}
				else if (task.Type == TaskType.ManualByChapter)
				{
					List<int> done = task.GetCompletedChapters(result.BookNum, lastChapter).ToList();
					entries.AddRange(done.Select(c => n + "-" + c));
					allDone &= done.Count == lastChapter;
				}
			}
			result.ChapterStatus = allDone ? null : entries;
		}

		/// <summary>
		/// Brings the book status of each stage up to date with its tasks for the planned books (books
		/// with nothing done have none).
		/// </summary>
		protected void CleanUpProgress()
		{
			foreach (Stage stage in Stages)
			{
				var statuses = new List<StageBookStatus>();
				foreach (int bookNum in PlannedBooks.SelectedBookNumbers)
				{
					var status = new StageBookStatus(bookNum);
					FillChapterStatus(status, ScrText.GetLastChapterEditableByAnyUser(bookNum), stage);
					if (status.ChapterStatus == null || status.ChapterStatus.Count > 0)
						statuses.Add(status);
				}
				lock (stage.StageBookStatus)
				{
					stage.StageBookStatus.Clear();
					stage.StageBookStatus.AddRange(statuses);
				}
			}
		}
		#endregion
	}
}
