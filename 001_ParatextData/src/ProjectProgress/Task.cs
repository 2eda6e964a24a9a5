using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// A task of a stage that users do by hand (by book, by chapter or once for the project), with
	/// its effort rates and its status per book and chapter.
	/// </summary>
	public sealed class Task : TaskBase
	{
		/// <summary>
		/// For serialization.
		/// </summary>
		public Task()
		{
			Id = Guid.NewGuid().ToString();
			Names = new SerializableStringDictionary();
			Descriptions = new SerializableStringDictionary();
		}

		/// <summary>
		/// A new task of the given type with its name and description in the given language.
		/// </summary>
		public Task(Enum<TaskType> type, string name, string description, string language) : this()
		{
			Type = type;
			Names[language] = name;
			Descriptions[language] = description;
		}

		/// <summary>All the names by language code.</summary>
		[XmlElement("Names")]
		public SerializableStringDictionary Names { get; set; }

		/// <summary>All the descriptions by language code.</summary>
		[XmlElement("Descriptions")]
		public SerializableStringDictionary Descriptions { get; set; }

		/// <summary>Name of the task in the best language available.</summary>
		[XmlIgnore]
		public string BestName => ProjectProgressUtils.GetBestString(Names);

		/// <summary>Verses per day that can be done in the easiest books.</summary>
		public int EasiestBooksVPD { get; set; }

		/// <summary>Verses per day that can be done in easy books.</summary>
		public int EasyBooksVPD { get; set; }

		/// <summary>Verses per day that can be done in books of moderate difficulty.</summary>
		public int ModerateBooksVPD { get; set; }

		/// <summary>Verses per day that can be done in difficult books.</summary>
		public int DifficultBooksVPD { get; set; }

		/// <summary>Whether the user chose the availability of the stage's first task.</summary>
		public bool FirstTaskManuallySet { get; set; }

		/// <summary>When the task may be started.</summary>
		public AvailabilityType Availability { get; set; }

		/// <summary>The stage that must be complete first, when <see cref="Availability"/> depends on one.</summary>
		public string PrerequisiteStageId { get; set; }

		/// <summary>The status of the task per book and chapter.</summary>
		[XmlElement("Status")]
		public List<TaskStatusEntry> TaskStatus = new List<TaskStatusEntry>();

		/// <summary>The entries of <see cref="TaskStatus"/> by their book and chapter.</summary>
		[XmlIgnore]
		public Dictionary<string, TaskStatusEntry> TaskStatusMap = new Dictionary<string, TaskStatusEntry>();

		/// <summary>
		/// Gets the status of the task for the book (chapter 0) or chapter: its text, when it was set
		/// and whether the task is done there.
		/// </summary>
		public void GetStatus(int bookNum, int chapterNum, out string status, out DateTimeOffset actionDate,
			out bool completed)
		{
			TaskStatusEntry entry = FindStatus(bookNum, chapterNum);
			status = entry?.Status;
			actionDate = entry?.Date == null ? DateTimeOffset.MinValue :
				DateTimeOffset.Parse(entry.Date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			completed = entry != null && entry.Completed;
		}

		/// <summary>
		/// Sets the status of the task for the book (chapter 0) or chapter.
		/// </summary>
		public void SetStatus(int bookNum, int chapterNum, string status, bool completed, DateTimeOffset actionDate)
		{
			TaskStatusEntry entry = FindStatus(bookNum, chapterNum);
			if (entry == null)
			{
				entry = new TaskStatusEntry(StatusKey(bookNum, chapterNum));
				TaskStatus.Add(entry);
				TaskStatusMap[entry.BookChapter] = entry;
			}
			entry.Status = status;
			entry.Completed = completed;
			entry.Date = actionDate.ToString("o", CultureInfo.InvariantCulture);
		}

		/// <summary>True when the task is done for the whole book.</summary>
		public bool IsComplete(int bookNum)
		{
			return IsComplete(bookNum, 0);
		}

		/// <summary>True when the task is done for every chapter from 1 to lastChapter.</summary>
		public bool IsCompleteForAllChapters(int bookNum, int lastChapter)
		{
			return GetCompletedChapters(bookNum, lastChapter).Count() == lastChapter;
		}

		/// <summary>The chapters from 1 to lastChapter for which the task is done.</summary>
		public IEnumerable<int> GetCompletedChapters(int bookNum, int lastChapter)
		{
			return Enumerable.Range(1, Math.Max(lastChapter, 0)).Where(c => IsComplete(bookNum, c));
		}

		private bool IsComplete(int bookNum, int chapterNum)
		{
			TaskStatusEntry entry = FindStatus(bookNum, chapterNum);
			return entry != null && entry.Completed;
		}

		private TaskStatusEntry FindStatus(int bookNum, int chapterNum)
		{
			// The map is an index of the list; it is rebuilt when the list was read or changed
			// without it.
			if (TaskStatusMap.Count != TaskStatus.Count)
			{
				TaskStatusMap.Clear();
				foreach (TaskStatusEntry entry in TaskStatus)
					TaskStatusMap[entry.BookChapter] = entry;
			}
			TaskStatusMap.TryGetValue(StatusKey(bookNum, chapterNum), out TaskStatusEntry result);
			return result;
		}

		private static string StatusKey(int bookNum, int chapterNum)
		{
			string bookId = bookNum <= 0 ? "ZZZ" : Canon.BookNumberToId(bookNum);
			return chapterNum == 0 ? bookId : bookId + " " + chapterNum;
		}
	}
}
