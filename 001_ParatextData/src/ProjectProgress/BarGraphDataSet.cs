/*
 * Precomputes effort figures for each selected book, per progress stage and summed over all
 * stages, so a bar graph can later read them by book and stage id. The constructor walks books,
 * then stages, then tasks. By-book tasks are counted once with chapter 0, and by-chapter tasks
 * once per chapter. UpdateEffortDataForTask adds each task's effort to the running totals. Results
 * go into two dictionaries keyed by CreateKey strings, which the getters only read back.
 */
using SIL.Scripture;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Paratext.Data.ProjectProgress
{
	public sealed class BarGraphDataSet : GraphDataSetBase
	{
		/// <summary>
		/// Stage id under which the sums over all stages are stored; it is also the getters'
		/// default stage.
		/// </summary>
		public const string stageIdForAllStages = "0";
		private readonly DateTime sinceDate;
		private readonly Dictionary<string, float> effortCompletedMap = new Dictionary<string, float>();
		private readonly Dictionary<string, float> totalEffortMap = new Dictionary<string, float>();

		public BarGraphDataSet(ReadOnlyProjectProgressInfo progress, SelectedBooks selectedPassages, DateTime sinceDate) : base(progress)
		{
			this.sinceDate = ProjectProgressUtils.OnlyToDay(sinceDate);
			var chapterNumsByBook = selectedPassages.GetChaptersForBook(versification);
			foreach(var bookNum in selectedPassages.SelectedBookNumbers)
			{
				var bookId = Canon.BookNumberToId(bookNum);
				var finalChapterNum = versification.GetLastChapter(bookNum);
				// A null map means no chapter filter, so a book whose last chapter is 50 yields
				// chapters 1 through 50.
				var chapterNums = chapterNumsByBook == null ? Enumerable.Range(1, finalChapterNum).ToList() : chapterNumsByBook[bookNum];
				var completedEffortForBookForAllStages = 0f;
				var totalEffortForBookForAllStages = 0f;
				var completedEffortForBookForAllStagesSinceDate = 0f;

				foreach(var stage in progress.Stages)
				{
					var totalEffort = 0f;
					var completedEffort = 0f;
					var effortAfterSinceDate = 0f;

					foreach(var task in stage.Tasks)
					{
						if(task.Type == TaskType.ManualByBook)
							UpdateEffortDataForTask(task, bookNum, 0, ref totalEffort, ref completedEffort, ref effortAfterSinceDate);
						else if(task.Type == TaskType.ManualByChapter)
						{
							foreach(var chapNum in chapterNums)
								UpdateEffortDataForTask(task, bookNum, chapNum, ref totalEffort, ref completedEffort, ref effortAfterSinceDate);
						}
					}
					effortCompletedMap[CreateKey(bookId, stage.Id, false)] = completedEffort;
					// The false entry holds all completed effort, the true entry the part of it
					// completed on or after sinceDate.
					effortCompletedMap[CreateKey(bookId, stage.Id, true)] = effortAfterSinceDate;
					totalEffortMap[CreateKey(bookId, stage.Id)] = totalEffort;

					completedEffortForBookForAllStages += completedEffort;
					totalEffortForBookForAllStages += totalEffort;
					completedEffortForBookForAllStagesSinceDate += effortAfterSinceDate;
				}

				effortCompletedMap[CreateKey(bookId, stageIdForAllStages, false)] = completedEffortForBookForAllStages;
				effortCompletedMap[CreateKey(bookId, stageIdForAllStages, true)] = completedEffortForBookForAllStagesSinceDate;
				// Each of these three entries holds the sum of the matching per-stage values
				// above.
				totalEffortMap[CreateKey(bookId, stageIdForAllStages)] = totalEffortForBookForAllStages;
			}
		}

		public float GetCompletedEffort(string bookId, string stageId = stageIdForAllStages, bool onlySinceDate = false)
		{
			// The dictionary indexer throws KeyNotFoundException for a book or stage the
			// constructor did not compute.
			return effortCompletedMap[CreateKey(bookId, stageId, onlySinceDate)];
		}

		public float GetTotalEffort(string bookId, string stageId = stageIdForAllStages)
		{
			return totalEffortMap[CreateKey(bookId, stageId)];
		}

		private void UpdateEffortDataForTask(Task task, int bookNum, int chapterNum, ref float totalEffort,
			ref float completedEffort, ref float effortAfterSinceDate)
		{
			task.GetStatus(bookNum, chapterNum, out var status, out var actionDate, out var bCompleted);

			// Every task's effort counts toward the total, whether completed or not.
			var effortToAdd = GetEffortRequiredForTask(task, bookNum, chapterNum);
			if(bCompleted)
			{
				// All completed effort counts; the part on or after sinceDate is also kept apart.
				if(actionDate.DateTime >= sinceDate)
					effortAfterSinceDate += effortToAdd;
				completedEffort += effortToAdd;
			}

			totalEffort += effortToAdd;
		}

		/// <summary>
		/// The bool is appended in its string form, so GEN, stage 2, true gives "GEN-2-True". With
		/// no bool the key is "GEN-2", and the two maps stay separate.
		/// </summary>
		private static string CreateKey(string bookId, string stageId = stageIdForAllStages, bool? sinceDate = null)
		{
			return sinceDate == null
				? bookId + "-" + stageId
				: bookId + "-" + stageId + "-" + sinceDate;

		}
	}
}
