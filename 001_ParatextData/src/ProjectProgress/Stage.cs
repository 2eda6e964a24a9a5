using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data.Checking;
using PtxUtils;
using PtxUtils.UndoRedo;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A stage consisting of several tasks
	/// </summary>
	public sealed class Stage : ICloneable, IDeepEquatable<Stage>
	{
		/// <summary>
		/// Set while loading or cloning so that optional checks are read from the extended data
		/// </summary>
		public static bool LoadingExtendedData;

		#region Constructor
		/// <summary>
		/// An empty stage
		/// </summary>
		public Stage()
		{
			Id = Guid.NewGuid().ToString();
			Names = new SerializableStringDictionary();
			Descriptions = new SerializableStringDictionary();
			Tasks = new List<Task>();
			Checks = new List<Check>();
			OptionalChecks = new List<Check>();
			StageBookStatus = new List<StageBookStatus>();
		}
		#endregion

		#region Serialized data
		/// <summary>
		/// Uniquely identifies this stage
		/// </summary>
		[XmlAttribute("id")]
		public string Id { get; set; }

		/// <summary>Gets or sets all the tasks</summary>
		[XmlElement("Task")]
		public List<Task> Tasks { get; set; }

		/// <summary>Gets or sets all the check tasks</summary>
		[XmlElement("Check")]
		public List<Check> Checks { get; set; }

		/// <summary>Gets or sets all task type tasks and check tasks together</summary>
		[XmlIgnore]
		public IEnumerable<TaskBase> TasksAndChecks { get { return Tasks.Concat((IEnumerable<TaskBase>)Checks); } }

		/// <summary>Gets or sets whether to store extended data.  This extended data is used when saving/loading a stage, but not while the stage is inside a projectprogress</summary>
		[XmlIgnore]
		public bool IncludeExtendedData { get; set; }

		/// <summary>
		/// The full data content of the OptionalTask type checks, because these need
		/// to be saved when making copies but not when part of the whole project progress, unless
		/// they are actually used at that moment. The transformation is accomplished
		/// by omitting the serialization attribute in normal case and relying on it
		/// in the custom property for extended use.
		/// </summary>
		[XmlIgnore]
		public List<Check> OptionalChecks { get; set; }

		/// <summary>Get or set all optional check tasks. </summary>
		[XmlElement("OptionalCheck")]
		public List<Check> OptionalChecksInternal
		{
			// Returning null makes the serializer omit OptionalCheck elements unless extended data
			// was requested.
			get { return IncludeExtendedData ? OptionalChecks : null; }
			set
			{
				// Outside a load or clone, deserialized OptionalCheck elements are dropped so a
				// stage inside project progress never picks them up.
				if (!LoadingExtendedData)
					return;
				OptionalChecks = value;
				// Receiving optional checks marks the stage as carrying extended data, so saving
				// it again writes them back.
				IncludeExtendedData = true;
			}
		}

		/// <summary>All the names by language code</summary>
		[XmlElement("Names")]
		public SerializableStringDictionary Names { get; set; }

		/// <summary>All the descriptions by language code</summary>
		[XmlElement("Descriptions")]
		public SerializableStringDictionary Descriptions { get; set; }

		/// <summary>
		/// Target book completion dates. The target dates are stored as strings but
		/// we use DateTimeOffset? which represents a localized datatime. Internal data is stored
		/// in UTC.
		/// </summary>
		public SerializableDictionary<int, string> TargetCompletionDateMap = new SerializableDictionary<int, string>();

		/// <summary>
		/// A list of Stage-book-chapter status objects that we keep the completed status inside so that we
		/// can do the checking of chapters comparisons on a book-by-book status rather than book-chapter
		/// </summary>
		[XmlArray("BookStatus")]
		[XmlArrayItem("CompletedChapters")]
		public List<StageBookStatus> StageBookStatus;
		#endregion

		#region Computed publicly available properties
		/// <summary>Name of stage</summary>
		public string BestName { get { return ProjectProgressUtils.GetBestString(Names); } }
		/// <summary>Description of stage</summary>
		public string BestDescription { get { return ProjectProgressUtils.GetBestString(Descriptions); } }
		#endregion

		#region Helper operations

		/// <summary>
		/// Gets the index of the task with the given id or -1 if not found. This is used to store when 
		/// to start tasks.
		/// </summary>
		public int GetTaskIndex(string taskId)
		{
			return Tasks.FindIndex(t => t.Id == taskId);
		}

		/// <summary>
		/// Gets the completion date (in local time) of the given book number stage. This date is stored in UTC, so
		/// the local time may be different than the input set by the user because of timezone difference when
		/// syncing.
		/// </summary>
		public DateTimeOffset? GetTargetDate(int bookNum)
		{
			// Values are stored with the round-trip "o" format in SetTargetDate, so RoundtripKind
			// keeps the stored offset when parsing back.
			bool found = TargetCompletionDateMap.TryGetValue(bookNum, out var targetDateStr);
			return found ? (DateTimeOffset?)DateTimeOffset.Parse(targetDateStr, null,
							System.Globalization.DateTimeStyles.RoundtripKind)
						: null;
		}

		/// <summary>
		/// Sets the completion date of the given book number stage. Should be in local time.
		/// </summary>
		public void SetTargetDate(int bookNum, DateTimeOffset? targetDate)
		{
			if (targetDate == null)
				TargetCompletionDateMap.Remove(bookNum);
			else
				TargetCompletionDateMap[bookNum] = targetDate.Value.ToString("o");
		}

		#endregion

		#region Comparer
		private sealed class TaskBaseComparer : IEqualityComparer<TaskBase>
		{
			public static readonly TaskBaseComparer Instance = new TaskBaseComparer();

			private TaskBaseComparer()
			{
			}

			#region IEqualityComparer<TaskBase> Members
			public bool Equals(TaskBase x, TaskBase y)
			{
				return x.DeepEquals(y);
			}

			public int GetHashCode(TaskBase obj)
			{
				// This comparer is only meant for SequenceEqual and keyed set comparison, which
				// need Equals alone; hashing is refused.
				throw new NotSupportedException("GetHashCode");
			}

			#endregion
		}
		#endregion

		#region ISerializable, ICloneable, and IDeepEquatable members
		/// <summary>
		/// Is the stage deeply equal to the given other
		/// </summary>
		public bool DeepEquals(Stage other)
		{
			// Tasks must match in order, while checks, names, descriptions and book status compare
			// as sets; optional checks and target dates are not compared.
			return Id == other.Id &&
			       Tasks.SequenceEqual(other.Tasks, TaskBaseComparer.Instance) &&
			       Checks.KeyedSetsEqual(other.Checks, TaskBaseComparer.Instance) &&
				   Names.KeyedSetsEqual(other.Names) &&
				   Descriptions.KeyedSetsEqual(other.Descriptions) &&
				   this.StageBookStatus.KeyedSetsEqual(other.StageBookStatus);
		}

		/// <summary>
		/// Returns the best name of the stage
		/// </summary>
		/// <returns>string</returns>
		public override string ToString()
		{
			return BestName;
		}

		/// <summary>
		/// Combines the IDs of all tasks and checks.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 0;
			// XOR of ids ignores order, so stages that Equals treats as different by order can
			// hash the same, which is allowed.
			foreach (var taskToBeDone in Tasks.Concat((IEnumerable<TaskBase>)Checks))
				result ^= taskToBeDone.Id.GetHashCode();
			return result;
		}

		/// <summary>
		/// Performs a deep clone
		/// </summary>
		public object Clone()
		{
			// The flag is restored on both this stage and the clone, so cloning never changes how
			// either is saved later.
			var old = IncludeExtendedData;
			try
			{
				// For a deep clone, extended data needs to be included
				LoadingExtendedData = true;
				IncludeExtendedData = true;
				var result = Memento.Clone(this);
				result.IncludeExtendedData = old;
				return result;
			}
			finally
			{
				IncludeExtendedData = old;
				LoadingExtendedData = false;
			}
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			// Unlike DeepEquals, this compares only the stage id and the task and check ids in
			// order.
			if (!(obj is Stage o) || o.Id != Id || o.Tasks.Count != Tasks.Count || o.Checks.Count != Checks.Count)
				return false;
			for (int i = 0; i < Tasks.Count; i++)
			{
				if (o.Tasks[i].Id != Tasks[i].Id)
					return false;
			}
			for (int i = 0; i < Checks.Count; i++)
			{
				if (o.Checks[i].Id != Checks[i].Id)
					return false;
			}
			return true;
		}

		/// <summary>
		/// For a given book, determines whether all manual tasks have been completed. Answer is both if all the
		/// tasks have been completed, none if none of them are completed, or partial if some are completed and some
		/// are not.
		/// </summary>
		public TaskCompleteStatus GetManualTasksStatus(int bookNum, int lastChapter)
		{
			int nComplete = 0;
			int nNotComplete = 0;
			foreach (var task in Tasks)
			{
				if (task.Type == TaskType.ManualByChapter )
				{
					var chaptersComplete = task.GetCompletedChapters(bookNum, lastChapter).Count();
					// Some but not all chapters done in one by-chapter task makes the whole book
					// partial at once.
					if ((chaptersComplete > 0) && (chaptersComplete < lastChapter))
						return TaskCompleteStatus.Partial;
				}
				// By-project tasks are counted neither way, so a stage holding only those reports
				// All.
				if (task.Type == TaskType.ManualByBook && !task.IsComplete(bookNum) ||
					task.Type == TaskType.ManualByChapter && !task.IsCompleteForAllChapters(bookNum, lastChapter) )
				{
					nNotComplete++;
				}
				else if (task.Type != TaskType.ManualByProject)
				{
					nComplete++;
				}
				// Returning on the first mix of done and not done tasks skips counting the rest.
				if (nComplete > 0 && nNotComplete > 0)
					return TaskCompleteStatus.Partial;
			}
			// Reaching here means no mix, so any incomplete task means none are done.
			return nNotComplete == 0 ? TaskCompleteStatus.All : TaskCompleteStatus.None;
		}

		/// <summary>
		/// Gets the first prerequisite stage that is not compelte.  If all prereq's are complete, then returns
		/// null
		/// </summary>
		public Stage GetIncompletePrerequisiteStage(int bookNum, ReadOnlyProjectProgressInfo progress)
		{
			foreach (var task in Tasks)
				if (task.Availability.DependsOnStage())
				{
					int stageIndex = progress.GetStageIndex(task.PrerequisiteStageId);
					if (task.Availability == AvailabilityType.WhenStageIsComplete)
					{
						// For a whole-stage dependency, the first incomplete prerequisite is
						// returned and the remaining tasks are skipped.
						if (progress.IsCompleteAtStage(stageIndex, bookNum))
							continue;
						return progress.GetStage(stageIndex);
					}
					if (task.Availability == AvailabilityType.WhenStageIsCompleteByChapter)
					{
						// By-chapter dependencies need every chapter up to the last editable one
						// complete; the first missing chapter returns that stage.
						int lastChapter = progress.ScrText.GetLastChapterEditableByAnyUser(bookNum);
						for (int ch = 1; ch <= lastChapter; ch++)
							if (!progress.IsCompleteAtStage(stageIndex, bookNum, ch))
								return progress.GetStage(stageIndex);
					}
				}
			return null;
		}

		/// <summary>
		/// Gets the stages that the tasks in this stage depend on
		/// </summary>
		public IEnumerable<Stage> GetPrerequisiteStages(ReadOnlyProjectProgressInfo progress)
		{
			foreach (var task in Tasks)
				if (task.Availability.DependsOnStage())
					yield return progress.GetStage(progress.GetStageIndex(task.PrerequisiteStageId));
		}

		/// <summary>Insert a task at the given index</summary>
		public Task AddTask(PtxUtils.Enum<TaskType> type, string name, string language, int insertionIndex)
		{
			Task t = new Task(type, name, "", language);
			// New tasks start at 1000 for every difficulty level until the user changes them.
			t.EasiestBooksVPD = t.EasyBooksVPD = t.ModerateBooksVPD = t.DifficultBooksVPD = 1000;
			Tasks.Insert(insertionIndex, t);
			return t;
		}

		/// <summary>Add a check. Either the checkId or spec should be set depending on the type.
		/// Or no details at all for the standard check. To add an optional task instead of a required
		/// check, set the optional parameter to true, but the type can never be OptionalTask</summary>
		public Check AddCheck(PtxUtils.Enum<TaskType> type, string details = null, bool optional = false)
		{
			// Only a basic check reads details as a check id; other types keep details as their
			// spec.
			var checkId = type == TaskType.BasicCheck ? new PtxUtils.Enum<CheckType>(details) : PtxUtils.Enum<CheckType>.Null;
			Check check = new Check(type, checkId,
				checkId == PtxUtils.Enum<CheckType>.Null ? details : null);

			if (optional)
				OptionalChecks.Add(check);
			else
				Checks.Add(check);

			return check;
		}

		/// <summary>Remove a task</summary>
		public void RemoveTask(Task task)
		{
			Tasks.Remove(task);
		}

		/// <summary>Move a task by 1 position</summary>
		public void MoveTask(int taskIndex, bool upward)
		{
			// Can't go beyond start or end
			if ((upward && taskIndex == 0) || (!upward && taskIndex == (Tasks.Count - 1)))
				return;

			// Move it
			var task = Tasks[taskIndex];
			// Removing then inserting at index ±1 swaps the task with its neighbour; the earlier
			// return keeps that index in range.
			Tasks.RemoveAt(taskIndex);
			Tasks.Insert(taskIndex + (upward ? -1 : 1), task);
		}
		#endregion
	}

	/// <summary>
	/// A helper class that stores the information about the completion status of a book+stage+chapter. In version
	/// prior to 9.4.0.0 the code stored each individual chapter status, but that's a lot of duplication of the list
	/// of chapters per book per stage. This class holds that list ones, and we store a list of these to reconstruct
	/// all the data.
	/// </summary>
	public sealed class StageBookStatus
	{
		/// <summary>Designed for serialization and deserialization</summary>
		private StageBookStatus() { }

		/// <summary>Create a basic stage-book-chapter all-completed status</summary>
		public StageBookStatus(int bookNum)
		{
			BookNum = bookNum;
		}

		/// <summary>A standard ParatextData method</summary>
		public override bool Equals(object obj)
		{
			var other = obj as StageBookStatus;
			if (other == null || BookNum != other.BookNum)
				return false;

			// Entries with and without a chapter list never match, even for the same book.
			if ((ChapterStatus != null && other.ChapterStatus == null) ||
				(ChapterStatus == null && other.ChapterStatus != null))
			{
				return false;
			}

			return (ChapterStatus == null) || (other.ChapterStatus == null) ||
				   ChapterStatus.SequenceEqual(other.ChapterStatus);
		}

		/// <summary>A standard ParatextData method</summary>
		public override int GetHashCode()
		{
			// Equal entries always share BookNum, so hashing on the book alone stays consistent
			// with Equals.
			return BookNum;
		}

		/// <summary>The book number of the book</summary>
		[XmlAttribute]
		public int BookNum;

		/// <summary>
		/// The list of task-chapter items that we can search quickly using the List.Contains method. The
		/// matching style will be "<n>-<chapter>" where <n> is the index position of the stage's task
		/// for use when matching against the description list per chapter. Later versions store less
		/// combinations that are reconstructed upon loading so that the conversion is easier and the file
		/// version numbers remains the same. See ProjectProgressInfo.ReconstructOldFormat
		/// </summary>
		[XmlElement("ChapRevId")]
		public List<string> ChapterStatus;
	}

	/// <summary>
	/// A class defining the completed verses for a project-stage
	/// </summary>
	public sealed class StageProgressCount
	{
		/// <summary>
		/// Set up the defaults
		/// </summary>
		public StageProgressCount(int versesCompleted, int versesTotal)
		{
			VersesCompleted = versesCompleted;
			VersesTotal = versesTotal;
		}

		/// <summary>The number of completed verses</summary>
		public readonly int VersesCompleted;

		/// <summary>The total number of verses</summary>
		public readonly int VersesTotal;
	}
}
