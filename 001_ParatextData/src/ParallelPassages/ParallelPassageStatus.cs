using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Paratext.Data.ProjectSettingsAccess;
using SIL.Scripture;

namespace Paratext.Data.ParallelPassages
{
	/// <summary>
	/// File that contains information for each passage
	/// </summary>
	public class ParallelPassageStatuses : PersistedProjectFile
	{
		public const string fileName = "ParallelPassageStatus.xml";

		/// <summary>
		/// Set when I get the information from the XML, that is, this is a cached value of
		/// what is stored on disk after deserializing the XML.
		/// IMPORTANT: all updates to data must lock on "this".
		/// </summary>
		protected ParallelPassageData data;

		protected ParallelPassageStatuses(ScrText scrText) : base(scrText, fileName)
		{
			Reload();
		}

		public static ParallelPassageStatuses Get(ScrText scrText)
		{
			return FromCache(scrText, fileName, relPath => new ParallelPassageStatuses(scrText));
		}

		/// <summary>
		/// Checks run in a fixed order: ignored book, then missing text, then the stored status.
		/// With no stored status the passage counts as Unfinished. A stored Finished or Outdated
		/// status is reported as Outdated whenever the saved content differs from the current verse
		/// text.
		/// </summary>
		public PassageStates GetPassageState(VerseRef headVerse, List<VerseRef> verses)
		{
			// For a book not present in the project the text is null, which later reads as
			// MissingText. A present book with no verse text gives "".
			var versesText = scrText.Settings.BooksPresentSet.IsSelected(headVerse.BookNum)
				? scrText.GetVerseText(headVerse) ?? ""
				: null;
			if (IsIgnoredBook(headVerse.BookNum))
				return PassageStates.IgnoredBook;

			if (string.IsNullOrEmpty(versesText))
				return PassageStates.MissingText;

			ParallelPassageStatus status;
			if (data.StatusMap.TryGetValue(CreateKey(headVerse, verses), out status))
			{
				if (status.Status == PassageStates.Unfinished)
					return PassageStates.Unfinished;
				else if ((status.VerseContent ?? "") != versesText)
					return PassageStates.Outdated;
				else
					return PassageStates.Finished;
			}

			return PassageStates.Unfinished;
		}

		public IGetText GetPreviousPassageVersion(VerseRef headVerse, List<VerseRef> verses)
		{
			ParallelPassageStatus status;
			data.StatusMap.TryGetValue(CreateKey(headVerse, verses), out status);
			return new ParallelPassagePreviousVersion(status);
		}

		/// <summary>
		/// No books listed means no book is ignored. Otherwise any book not in the list is ignored.
		/// </summary>
		public bool IsIgnoredBook(int bookNum)
		{
			var prog = scrText.Progress;
			
			// Can happen if we have an empty project with a ProjectSetup.ParallelPassagesBooks file that
			// is written by scripture present in another project. This should make any ParallelPassagesBooks
			// specified by Planning the default if ProjectSetup.ParallelPassagesBooks is not specified.
			if (scrText.Settings.ParallelPassagesBooks.Count == 0 && prog.StageCount == 0 && prog.PlannedBooks.Count > 0)
				scrText.Settings.ParallelPassagesBooks = prog.PlannedBooks;
			return scrText.Settings.ParallelPassagesBooks.Count > 0 && !scrText.Settings.ParallelPassagesBooks.IsSelected(bookNum);
		}

		public void SetPassageState(VerseRef headVerse, List<VerseRef> verses, PassageStates state)
		{
			// Only states other than Unfinished record the current verse text. That text is what
			// GetPassageState later compares against to detect Outdated.
			string verseText = state != PassageStates.Unfinished
				? scrText.GetVerseText(headVerse)
				: "";
			var newStatus = new ParallelPassageStatus(CreateKey(headVerse, verses), state, verseText ?? "");
			using (UpdateLock())
				data.StatusMap[newStatus.PassageKey] = newStatus;
			Save();
		}

		public static bool IsSettableState(PassageStates state)
		{
			return state == PassageStates.Finished ||
				state == PassageStates.Unfinished ||
				state == PassageStates.Outdated;
		}

		/// <summary>
		/// The key is the head verse followed by each verse, separated by ";", in the order given.
		/// The same verses in a different order make a different key.
		/// </summary>
		private static string CreateKey(VerseRef headVerse, List<VerseRef> verses)
		{
			var bld = new StringBuilder();
			bld.Append(headVerse);
			foreach (VerseRef v in verses)
				bld.Append(";").Append(v);
			return bld.ToString();
		}

		protected override void ReadFromDisk()
		{
			data = ReadFile<ParallelPassageData>() ?? new ParallelPassageData();
		}

		protected override void WriteToDisk()
		{
			SaveFile(data);
		}

		public class ParallelPassagePreviousVersion : IGetText
		{
			private readonly ParallelPassageStatus status;

			/// <summary>
			/// The reference and flags are ignored. The text saved with the status is always
			/// returned, or "" when no status was stored.
			/// </summary>
			public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
			{
				if (status == null)
					return "";
				return status.VerseContent;
			}

			public event System.EventHandler<TextChangedEventArgs> TextChanged
			{
				add { } remove { }
			}

			public ParallelPassagePreviousVersion(ParallelPassageStatus status)
			{
				this.status = status;
			}
		}
	}

	[XmlRoot("PassageStatus")]
	public class ParallelPassageData
	{
		/// <summary>
		/// Don't add any bool property with default values.  If you do, it should be a bool?
		/// and you need to change the nullable ones back to non-nullable when writing to disk.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, ParallelPassageStatus> StatusMap = new Dictionary<string ,ParallelPassageStatus>();
		/// <summary>
		/// Only this array is serialized. Reading it rebuilds StatusMap keyed by PassageKey, and a
		/// duplicate key in the file makes ToDictionary throw.
		/// </summary>
		[XmlElement("Status")]
		public ParallelPassageStatus[] Statuses
		{
			get { return StatusMap.Values.ToArray(); } 
			set
			{
				StatusMap = value != null
					? value.ToDictionary(s => s.PassageKey)
					: new Dictionary <string, ParallelPassageStatus>();
			}
		}
	}

	public class ParallelPassageCurrentVersion : IGetText
	{
		readonly ScrText scrText;
		readonly VerseRef verseRef;

		public ParallelPassageCurrentVersion(ScrText scrText, VerseRef verseRef)
		{
			this.scrText = scrText;
			this.verseRef = verseRef;
			// The reference is converted into this project's versification once, here, and GetText
			// then ignores its own arguments.
			scrText.Settings.Versification.ChangeVersification(ref this.verseRef);
		}

		public string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			return scrText.Parser.GetVerseText(verseRef).Trim();
		}

		public event System.EventHandler<TextChangedEventArgs> TextChanged
		{
			add { } remove { }
		}
	}

	/// <summary>
	/// XML subelement for ScrStatus that contains miscellaneous notes
	/// </summary>
	[XmlType(TypeName="Passage")]
	public sealed class ParallelPassageStatus
	{
		private ParallelPassageStatus() { }

		public ParallelPassageStatus(string passageKey, PassageStates state, string verseContents)
		{
			PassageKey = passageKey;
			Status = state;
			VerseContent = verseContents;
		}

		/// <summary>
		/// Reference book chapter to query passage information
		/// </summary>
		[XmlAttribute ("passageKey")]
		public string PassageKey;

		/// <summary>
		/// State of the passage; only read for ScrStatus with passage status
		/// </summary>
		[XmlAttribute("status")]
		public PassageStates Status;

		[XmlElement("Content")]
		public string VerseContent;

		/// <summary>
		/// Field that contains 'assessed by' names
		/// </summary>
		[XmlElement ("Field")]
		public List<ParallelPassageStatusField> Fields = new List<ParallelPassageStatusField>();

		/// <summary>
		/// History of the changes of the passage
		/// </summary>
		[XmlArray ("History")]
		[XmlArrayItem ("StatusChange")]
		public List<ParallelPassageHistory> History;
	}

	public sealed class ParallelPassageHistory
	{
		private ParallelPassageHistory() { }

		public ParallelPassageHistory(string user, string changeDate, PassageStates status, string verseContent)
		{
			User = user;
			ChangeDate = changeDate;
			Status = status;
			VerseContent = verseContent;
		}

		/// <summary>
		/// User who made the change
		/// </summary>
		[XmlAttribute ("user")]
		public string User;

		/// <summary>
		/// Date that the change was made
		/// </summary>
		[XmlAttribute ("date")]
		public string ChangeDate;

		/// <summary>
		/// Status of the passage
		/// </summary>
		[XmlAttribute("status")]
		public PassageStates Status;

		/// <summary>
		/// Verse content of the passage
		/// </summary>
		[XmlElement("Content")]
		public string VerseContent;
	}

	public sealed class ParallelPassageStatusField
	{
		private ParallelPassageStatusField()
		{
			Value = "";
		}

		public ParallelPassageStatusField(string name, string value)
		{
			Name = name;
			Value = value;
		}

		/// <summary>
		/// Name of the field
		/// </summary>
		[XmlAttribute]
		public string Name;

		/// <summary>
		/// Value of the field.  Hide the real textContents property since we want an empty string very much to be equal to null
		/// and this will not serialize to null.
		/// </summary>
		[XmlText]
		public string Value;
	}
}
