/*
 * Loads and saves a project's progress plan through the nested ProgressDataFile, which reads
 * ProjectProgress.xml into a ProjectProgressData and then overlays custom optional checks from
 * ProjectProgressExt.xml. Each mutating override wraps the base-class operation in
 * file.UpdateLock, so the change happens under the file's lock and is written by a later Save. On
 * write, progress, tasks and checks are cleaned up, a TSV summary is attempted, and then the main
 * file and the extended file are written. The extended file is merged with its current on-disk
 * contents, matching stages and checks by Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using PtxUtils;
using PtxUtils.Progress;
using SIL.Scripture;
using SIL.Text;
using SIL.Extensions;
using Paratext.Data.Repository;
using Paratext.Data.Repository.Mergers;
using Paratext.Data.ProjectComments;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Information about a project's progress done and work remaining, as stored in ProjectProgress.xml
	/// </summary>
	public class ProjectProgressInfo : ReadOnlyProjectProgressInfo
	{
		#region ProgressDataFile class

		/// <summary>
		/// If CleanUpChecks runs while this constructor is still executing, owner.Data is null
		/// because owner.file has not been assigned yet, so that cleanup returns early.
		/// </summary>
		class ProgressDataFile : PersistedProjectFile
		{
			private readonly ProjectProgressInfo owner;
			public ProgressDataFile(ProjectProgressInfo owner) : base(owner.ScrText, fileName)
			{
				this.owner = owner;
				Reload();
			}

			public ProjectProgressData Data { get; set; }

			protected override void ReadFromDisk()
			{
				Data = ReadFile<ProjectProgressData>();
				// A missing or unreadable file yields an empty version 1.0 plan, skipping the
				// extended-data overlay and the check cleanup.
				if (Data == null)
				{
					Data = new ProjectProgressData(new Version(1, 0));
					return;
				}

				// Extended data is merged before the NotesAssignedToMeCheck test, so optional
				// checks from the extension file are in place before any check is added or
				// removed.
				ProgressExtDataFile.AddExtendedData(scrText, Data);
				if (Data.StageCount > 0)
				{
					// The first stage should always have a NotesAssignedToMeCheck.
					if (Data.Stages[0].Checks.All(c => c.Type != TaskType.NotesAssignedToMeCheck))
						Data.Stages[0].AddCheck(TaskType.NotesAssignedToMeCheck);
				}

				CleanUpChecks();
			}

			protected override void WriteToDisk()
			{
				// Cleanup runs before the TSV and SaveFile calls, so both outputs reflect the
				// cleaned data; the extended file is written last, after the main file.
				owner.CleanUpProgress();
				CleanUpTasks();
				CleanUpChecks();
				ErrorUtils.IgnoreErrors("Creation of Progress TSV file is optional", owner.WriteTSV);
				SaveFile(Data);
				ProgressExtDataFile.SaveExtendedData(ScrText, Data);
			}

			private void CleanUpTasks()
			{
				using ((UpdateLock(true)))
				{
					for (int stageIndex = 0; stageIndex < Data.StageCount; stageIndex++)
					{
						// Only the first task of each stage may keep FirstTaskManuallySet; every
						// later task in the stage has it reset to false.
						Boolean isFirstTask = true;
						foreach (Task t in Data.Stages[stageIndex].Tasks)
						{
							if (!isFirstTask)
								t.FirstTaskManuallySet = false;

							// Default any unset verses-per-day values.
							if (t.EasiestBooksVPD == 0) t.EasiestBooksVPD = 1000;
							// A verses-per-day value of zero is treated as unset and defaulted to
							// 1000 for each difficulty level.
							if (t.EasyBooksVPD == 0) t.EasyBooksVPD = 1000;
							if (t.ModerateBooksVPD == 0) t.ModerateBooksVPD = 1000;
							if (t.DifficultBooksVPD == 0) t.DifficultBooksVPD = 1000;

							foreach (var ba in t.BookAssignments)
								ba.ChapterAssignments.Sort();
							isFirstTask = false;
						}
					}

					// Called inside this lock; the owner's override takes a nested
					// UpdateLock(false) and does nothing when the project is not writable.
					owner.EnsureDifficultyLevelsSet();
				}
			}

			void CleanUpChecks()
			{
				if (owner?.Data == null)
					return;
				// Without any checks there is nothing to validate, so CommentTags is not loaded.
				if (!Data.Stages.Any(s => s.Checks.Count > 0))
					return;

				var tags = CommentTags.Get(ScrText);
				// Note checks whose tag number is not known to the project's comment tags are
				// collected into a list first, so removal does not alter the sequence being
				// enumerated.
				var checks = Data.Stages.SelectMany(s => s.Checks)
					.Where(c => (c.Type == TaskType.NoteCheck || c.Type == TaskType.DerivedProjectNoteCheck) &&
					            !tags.IsKnown(GetTagForNoteCheck(c))).ToList();
				if (checks.Count > 0)
				{
					using ((UpdateLock(true)))
					{
						foreach (var check in checks)
						{
							// The owning stage is found by the check's Id rather than by scanning
							// stages here.
							Data.Stages[owner.GetStageIndexForTask(check.Id)].Checks.Remove(check);
						}
					}
				}
			}

			/// <summary>
			/// Derived-project note checks store "name|tag" in Details and plain note checks store
			/// the tag alone; for example "Proj|5" gives 5. A missing or empty tag gives 0, and
			/// non-numeric text makes Int32.Parse throw.
			/// </summary>
			static int GetTagForNoteCheck(Check check)
			{
				string tag = null;
				if (check.Type == TaskType.DerivedProjectNoteCheck)
				{
					var parts = check.Details.Split('|');
					tag = parts.Length > 1 ? parts[1] : null;
				}
				else if (check.Type == TaskType.NoteCheck)
				{
					tag = check.Details;
				}

				return string.IsNullOrEmpty(tag) ? 0 : Int32.Parse(tag);
			}
		}

		#endregion

		#region ProgressExtDataFile class

		[XmlRoot("ExtendedProgressInfo")]
		public class ProgressExtDataFile
		{
			[XmlAttribute]
			public int ExtendedDataVersion = currentExtendedDataVersion;
			public bool BasePlanTaskMovedStage;
			public const int currentExtendedDataVersion = 1;
			public List<ExtendedStage> ExtendedStages;

			/// <summary>
			/// Without an extension file the data is left unchanged. Extended stages are matched to
			/// plan stages by Id; those with no match are ignored, and matched stages have their
			/// optional checks replaced wholesale.
			/// </summary>
			public static void AddExtendedData(ScrText scrText, ProjectProgressData data)
			{
				// Extended overrides for progress.xml, if any
				if (!scrText.FileManager.Exists(ProjectProgressInfo.extFileName))
					return;

				var extData = scrText.FileManager.GetXml<ProgressExtDataFile>(ProjectProgressInfo.extFileName);
				data.BasePlanTaskMovedStage = extData.BasePlanTaskMovedStage;
				foreach (var extStage in extData.ExtendedStages)
				{
					var stage = data.Stages.Find(s => s.Id == extStage.Id);
					if (stage != null)
					{
						// First clear the data (these must be the standard optional checks)
						stage.OptionalChecks.Clear();
						// ...now add the custom optional checks
						stage.OptionalChecks.AddRange(extStage.OptionalChecks);
					}
				}
			}

			public static void SaveExtendedData(ScrText scrText, ProjectProgressData data)
			{
				// Nothing is written when no task moved stage and no stage has optional checks;
				// otherwise only stages holding optional checks are included.
				if (!data.BasePlanTaskMovedStage && data.Stages.All(s => s.OptionalChecks.Count == 0))
					return;
				var extData = new ProgressExtDataFile();
				extData.ExtendedStages = data.Stages.Where(s => s.OptionalChecks.Count > 0)
					.Select(s => new ExtendedStage(s)).ToList();
				extData.BasePlanTaskMovedStage = data.BasePlanTaskMovedStage;

				var fileData = scrText.FileManager.GetXml<ProgressExtDataFile>(ProjectProgressInfo.extFileName);
				// An existing file with a newer ExtendedDataVersion is not overwritten here,
				// though it still goes through the merge below.
				if (fileData == null || fileData.ExtendedDataVersion <= currentExtendedDataVersion)
				{
					scrText.FileManager.SetXml(extData, ProjectProgressInfo.extFileName);
				}

				// Root and ExtendedStage elements are matched by element name; stages and optional
				// checks are matched by their Id attribute.
				var listInfos = new[]
				{
					new XmlListMergeInfo("/ExtendedProgressInfo", "name(.)"),
					new XmlListMergeInfo("ExtendedStages", "@Id"),
					new XmlListMergeInfo("ExtendedStage", "name(.)"),
					new XmlListMergeInfo("OptionalChecks", "@Id"),
				};
				var merger = new XmlMerger(listInfos);
				// The freshly serialized data is merged against what the file holds now, and the
				// result is written through WriteFileCreatingBackup.
				var newXml = XDocument.Parse(Memento.ToXmlString(extData, false, true));
				var fileXml = XDocument.Parse(scrText.FileManager.ReadAllText(ProjectProgressInfo.extFileName));
				var mergeResult = merger.Merge(newXml.Root?.CreateNavigator(), fileXml.Root?.CreateNavigator(), null);
				scrText.FileManager.WriteFileCreatingBackup(ProjectProgressInfo.extFileName,
					(fileName) =>
					{
						scrText.FileManager.WriteAllText(fileName, mergeResult.OuterXml);
					});
			}
		}

		public class ExtendedStage
		{
			[XmlAttribute]
			public string Id;
			public List<Check> OptionalChecks;

			/// <summary>
			/// Parameterless constructor for XML deserialization.
			/// </summary>
			private ExtendedStage()
			{
			}

			public ExtendedStage(Stage srcStage)
			{
				Id = srcStage.Id;
				// A new list is made, so later changes to the stage's OptionalChecks list do not
				// alter this snapshot's list.
				OptionalChecks = new List<Check>(srcStage.OptionalChecks);
			}
		}

		#endregion

		/// <summary>
		/// The {0} placeholder is filled by a format call elsewhere.
		/// </summary>
		public const string legacyProgressFile = "Progress{0}.xml";
		public const string legacyStagesFile = "stages.xml";
		public const string fileName = "ProjectProgress.xml";
		public const string extFileName = "ProjectProgressExt.xml";

		private readonly ProgressDataFile file;

		public ProjectProgressInfo(ScrText scrText) : base(scrText, false)
		{
			file = new ProgressDataFile(this);
		}

		public override ProjectProgressData Data
		{
			get
			{
				// Null-conditional because file is still unassigned while ProgressDataFile's
				// constructor runs.
				return file?.Data;
			}
			set
			{
				using (file.UpdateLock(true))
				{
					file.Data = value;
				}
			}
		}

		public override BookSet PlannedBooks
		{
			get => Data.PlannedBooks;
			set
			{
				using (file.UpdateLock(true))
					base.PlannedBooks = value;
			}
		}

		public override bool IsModified => file.IsModified;

		public override void CancelChanges()
		{
			file.CancelChanges();
		}

		public override PersistedFileLock UpdateLock(bool assumeDataModified = true)
		{
			return file.UpdateLock(assumeDataModified);
		}

		public override void Save(HashSet<string> newTasks = null)
		{
			if (newTasks != null)
			{
				using (file.UpdateLock(true))
				{
					// The flag is not reset between stages, and the loop breaks after the first
					// stage holding a new task; e.g. if stages 2 and 4 both contain new tasks,
					// only stage 2's progress is cleared.
					bool clearStageProgress = false;

					foreach (Stage stage in Stages)
					{
						foreach (Task task in stage.Tasks)
							if (newTasks.Contains(task.Id))
								clearStageProgress = true;

						if (clearStageProgress)
						{
							ClearStageProgress(stage.Id);
							break;
						}
					}
				}
			}

			file.Save();
		}

		public override void RemoveStage(int stageIndex)
		{
			using (file.UpdateLock(true))
				base.RemoveStage(stageIndex);
		}

		public override void InsertStage(Stage stage, int insertIndex)
		{
			using (file.UpdateLock(true))
				base.InsertStage(stage, insertIndex);
		}

		public override void MoveStage(int fromIndex, int toIndex)
		{
			using (file.UpdateLock(true))
				base.MoveStage(fromIndex, toIndex);
		}

		public override void MoveTaskAndChecks(Stage srcStage, Stage destStage)
		{
			using (file.UpdateLock(true))
				base.MoveTaskAndChecks(srcStage, destStage);
		}

		public override void SetBooksAtDifficulty(BookDifficultyLevel level, BookSet newBookSet)
		{
			using (file.UpdateLock(true))
				base.SetBooksAtDifficulty(level, newBookSet);
		}

		public override void CopyPlan(ProjectProgressData otherPlanData, List<Task> tasksToKeep)
		{
			using (file.UpdateLock(true))
			{
				base.CopyPlan(otherPlanData, tasksToKeep);
				// Update backtranslation checks that are relative to the current project
				Data.CheckBackTranslationChecks(ScrText);
			}
		}

		protected override bool EnsureDifficultyLevelsSet()
		{
			if (!ScrText.FileManager.IsWritable)
				return false;
			// The lock is taken without assuming a change; the data is marked modified only when
			// the base call reports it set something, so a no-op does not dirty the file.
			using (PersistedFileLock w = file.UpdateLock(false))
			{
				bool result = base.EnsureDifficultyLevelsSet();
				if (result)
					w.MarkDataModified();
				return result;
			}
		}

		public override void MoveTask(int stageIndex, int taskIndex, bool upward, out int newStageIndex, out int newTaskIndex)
		{
			using (file.UpdateLock(true))
				base.MoveTask(stageIndex, taskIndex, upward, out newStageIndex, out newTaskIndex);
		}

		public override bool FixTaskAvailability(out bool majorChange)
		{
			// Same pattern as EnsureDifficultyLevelsSet: modified only when availability was
			// actually changed.
			using (PersistedFileLock w = file.UpdateLock(false))
			{
				bool result = base.FixTaskAvailability(out majorChange);
				if (result)
					w.MarkDataModified();
				return result;
			}
		}

		public override void AddTasksToPlan(ProjectProgressData sourcePlan, List<Task> selectedTasks)
		{
			using (file.UpdateLock(true))
				base.AddTasksToPlan(sourcePlan, selectedTasks);
		}

		/// <summary>
		/// Adds the specified books to the progress plan.  Books are added at the end
		/// of the existing books as is.
		/// </summary>
		public override void AddBooksToProgressPlan(params int[] bookNumsToAdd)
		{
			using (file.UpdateLock(true))
				base.AddBooksToProgressPlan(bookNumsToAdd);
		}

		/// <summary>
		/// Clear the progress data from the given stage
		/// </summary>
		public override void ClearStageProgress(string stageId)
		{
			using (file.UpdateLock(true))
				base.ClearStageProgress(stageId);
		}

		/// <summary>
		/// Writes the book chapter status of the task for the starting verses referenced by VersesCompleted as bit
		/// maps to the provided StageBookStatus. If any verse in a chapter is marked complete the whole chapter
		/// is counted as complete.
		/// </summary>
		protected override void FillChapterStatus(StageBookStatus result, int lastChapter, Stage stage)
		{
			using (file.UpdateLock(true))
				base.FillChapterStatus(result, lastChapter, stage);
		}

		public override void SetChapterRevision(int stageIndex, int bookNum, int chapterNum, string revisionId)
		{
			using (file.UpdateLock(true))
				base.SetChapterRevision(stageIndex, bookNum, chapterNum, revisionId);
		}

		internal void WriteTSV()
		{
			// A plan without stages produces no TSV file at all.
			if (Data.StageCount == 0)
				return;
			using (var writer = ScrText.FileManager.OpenFileForWrite(tsvFileName, null))
			{
				writer.WriteLine("# version\t1");
				writer.Write("# stages");
				foreach (Stage stage in Data.Stages)
					writer.Write("\t" + stage.BestName);
				writer.WriteLine();
				if (!Data.Stages.Any())
					return;
				var graphData = new BarGraphDataSet(this, new SelectedBooks(Data.PlannedBooks, PassageType.UnsavedCustomSelection, null), DateTime.MinValue);
				// Total effort across all planned books and all stages is the denominator for each
				// stage's share of project effort.
				float totalProjectEffort = Data.PlannedBooks.SelectedBookNumbers.Sum(bookNum => graphData.GetTotalEffort(Canon.BookNumberToId(bookNum), BarGraphDataSet.stageIdForAllStages));
				foreach (int bookNum in Data.PlannedBooks.SelectedBookNumbers)
				{
					string bookId = Canon.BookNumberToId(bookNum);
					// Called with stage index 0; its out value v becomes the second column after
					// the book id.
					CalcCompletedChaptersAndVerses(0, bookNum, null, out int v);
					writer.Write("{0}\t{1}", bookId, v);
					foreach (Stage stage in Data.Stages)
					{
						float totalStageEffort = graphData.GetTotalEffort(bookId, stage.Id);
						float completedStageEffort = graphData.GetCompletedEffort(bookId, stage.Id, true);
						// Percent complete uses one decimal; e.g. completed effort 5 of a stage
						// effort of 20 gives 25.0, and zero stage effort gives 0.
						float percentCompleted = (totalStageEffort > 0 ? (completedStageEffort * 100f / totalStageEffort) : 0);
						// Share of project effort uses five decimals; e.g. stage effort 20 out of
						// a project total of 200 gives 10.00000, and a stage with zero calculated
						// difficulty for the book gets 0.
						float percentBookEffort = (GetCalculatedDifficultyForStage(bookNum, Data.Stages.IndexOf(stage)) > 0 ? (totalStageEffort * 100f / totalProjectEffort) : 0);
						// Invariant culture keeps the decimal separator a dot regardless of the
						// user's locale.
						writer.Write("\t{0}\t{1}", percentCompleted.ToString("f1", CultureInfo.InvariantCulture), percentBookEffort.ToString("f5", CultureInfo.InvariantCulture));
					}
					writer.WriteLine();
				}
			}
		}

	}
}
