using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Paratext.Data.Languages;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;
using PtxUtils;
using SIL.Scripture;

namespace Paratext.Data
{
	/// <summary>
	/// A project: a folder of USFM books and data files, with its settings, users and
	/// permissions. All file access goes through <see cref="FileManager"/>.
	/// </summary>
	public class ScrText
	{
		/// <summary>The project's short name.</summary>
		protected string name;
		/// <summary>True for a dictionary resource.</summary>
		protected bool isDictionary;
		/// <summary>True for a Marble resource.</summary>
		protected bool isMarbleResource;

		private static readonly Regex chapterRegex = new Regex(@"\\c\s+(\d+)", RegexOptions.Compiled);
		/// <summary>The project's short name and path.</summary>
		protected ProjectName projectName;
		/// <summary>The project's id when set by a subclass; otherwise it is read from the settings.</summary>
		protected HexId cachedGuid;
		/// <summary>The project's stylesheet, once read.</summary>
		protected readonly CachedValue<ScrStylesheet> cachedDefaultStylesheet = new CachedValue<ScrStylesheet>();
		private readonly ParatextUser user;
		private ProjectFileManager fileManager;
		private ProjectSettings settings;
		private PermissionManager permissions;
		private ScrParser parser;
		private ScrLanguage language;

		/// <summary>
		/// Makes the project of <paramref name="projectName"/>, for <paramref name="associatedUser"/>
		/// (null: the registered user). The subclass calls <see cref="Load"/> once it is set up.
		/// </summary>
		protected ScrText(ProjectName projectName, ParatextUser associatedUser, bool ignoreLoadErrors,
			bool isDictionary, bool isMarbleResource, bool isNewProject)
		{
			this.projectName = projectName;
			name = projectName.ShortName;
			user = associatedUser;
			this.isDictionary = isDictionary;
			this.isMarbleResource = isMarbleResource;
		}

		/// <summary>
		/// Makes a text for <paramref name="associatedUser"/> that loads no project of its own; the
		/// subclass sets <see cref="projectName"/>.
		/// </summary>
		protected ScrText(ParatextUser associatedUser)
		{
			user = associatedUser;
		}

		/// <summary>
		/// Makes the project of that short name for the registered user.
		/// </summary>
		protected ScrText(string name, bool ignoreLoadErrors, bool isDictionary, bool isMarbleResource)
			: this(new ProjectName(name), null, ignoreLoadErrors, isDictionary, isMarbleResource, false)
		{
		}

		/// <summary>
		/// Creates the file manager, then reads the settings and the permissions; a missing
		/// Settings.xml throws unless <paramref name="ignoreLoadErrors"/>.
		/// </summary>
		protected void Load(bool ignoreLoadErrors)
		{
			fileManager = CreateFileManager();
			settings = CreateProjectSettings(ignoreLoadErrors);
			permissions = CreatePermissionManager();
		}

		/// <summary>Creates the project's file manager.</summary>
		protected virtual ProjectFileManager CreateFileManager()
		{
			return new UserProjectFileManager(this);
		}

		/// <summary>Reads the project's settings.</summary>
		protected virtual ProjectSettings CreateProjectSettings(bool ignoreFileMissing)
		{
			return new ProjectSettings(this, ignoreFileMissing);
		}

		/// <summary>Reads the project's users and permissions.</summary>
		protected virtual PermissionManager CreatePermissionManager()
		{
			return new ProjectPermissionManager(this);
		}

		/// <summary>The project's short name.</summary>
		public virtual string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>The project's full name.</summary>
		public virtual string FullName => Settings.FullName;

		/// <summary>The path of the project (its folder, or its zip file for a resource).</summary>
		public string FullPath => projectName.ProjectPath;

		/// <summary>The project's folder.</summary>
		public virtual string Directory => projectName.ProjectPath;

		/// <summary>The project's id.</summary>
		public HexId Guid => cachedGuid ?? Settings.Guid;

		/// <summary>The project's settings.</summary>
		public virtual ProjectSettings Settings => settings;

		/// <summary>The user the project is opened for.</summary>
		public ParatextUser User => user ?? RegistrationInfo.DefaultUser;

		/// <summary>The project's users and their permissions.</summary>
		public PermissionManager Permissions => permissions;

		/// <summary>Reads and writes the project's files.</summary>
		public ProjectFileManager FileManager => fileManager;

		/// <summary>Reads the project's text by verse (one parser per project, caching tokens).</summary>
		public virtual ScrParser Parser => parser ?? (parser = new ScrParser(this));

		/// <summary>True for a resource (read-only text from a zip).</summary>
		public virtual bool IsResourceProject => false;

		/// <summary>True when the text is protected from copying.</summary>
		public virtual bool IsProtectedText => false;

		/// <summary>The project whose settings hold the text's settings: this one.</summary>
		public ScrText SettingsScrText => this;

		/// <summary>True once the project has been closed.</summary>
		public bool IsDisposed => false;

		/// <summary>The project that holds the text of the book: this one.</summary>
		public ScrText GetJoinedText(int bookNum)
		{
			return this;
		}

		/// <summary>The path of a book's file.</summary>
		public string BookFilePath(int bookNum)
		{
			return Settings.BookFileName(bookNum, true);
		}

		/// <summary>
		/// The stylesheet of a book: the project's stylesheet file (setting StyleSheet, default
		/// usfm.sty), found in the project folder, then in the projects folder, then beside the
		/// library.
		/// </summary>
		public ScrStylesheet ScrStylesheet(int bookNum)
		{
			return DefaultStylesheet;
		}

		/// <summary>The project's stylesheet (see <see cref="ScrStylesheet(int)"/>), read once.</summary>
		public ScrStylesheet DefaultStylesheet
		{
			get
			{
				return cachedDefaultStylesheet.Get(() =>
				{
					string file = Settings.DefaultStylesheetFileName;
					string path = new[] { Directory, ScrTextCollection.SettingsDirectory, ParatextInfo.BaseFolder }
						.Where(dir => dir != null).Select(dir => Path.Combine(dir, file)).FirstOrDefault(File.Exists) ??
						Path.Combine(ParatextInfo.BaseFolder, "usfm.sty");
					return new ScrStylesheet(path, null);
				});
			}
		}

		/// <summary>
		/// The USFM of the chapter of <paramref name="vref"/> (chapter 1 with the book's heading)
		/// or, when not <paramref name="singleChapter"/> or for chapter 0, of the whole book; ""
		/// when the book is missing. The project's versification is used as is.
		/// </summary>
		public virtual string GetText(VerseRef vref, bool singleChapter, bool doMapIn)
		{
			if (Settings.IsStudyBibleAdditions && !Settings.LocalBooksPresentSet.IsSelected(vref.BookNum))
				return Settings.TranslationInfo.BaseScrText?.GetText(vref, singleChapter, doMapIn) ?? "";
			string fileName = Settings.BookFileName(vref.BookNum);
			if (!FileManager.Exists(fileName))
				return "";
			string usfm = Settings.Encoder.Convert(FileManager.ReadAllBytes(fileName)).RemoveBOM();
			if (!singleChapter || vref.ChapterNum == 0)
				return usfm;
			return ProcessBookOrChapterText(usfm, SplitIntoChapters(Name, vref.BookNum, usfm), true, vref.ChapterNum);
		}

		/// <summary>The text of a verse, without markers.</summary>
		public string GetVerseText(VerseRef vref)
		{
			return Parser.GetVerseText(vref);
		}

		/// <summary>
		/// The whole book, or (when <paramref name="singleChapter"/>) its chapter
		/// <paramref name="chapterNum"/> out of <paramref name="chapters"/> as made by
		/// <see cref="SplitIntoChapters"/>; chapter 1 includes the book's heading.
		/// </summary>
		public string ProcessBookOrChapterText(string usfm, List<string> chapters, bool singleChapter, int chapterNum)
		{
			if (!singleChapter || chapterNum == 0)
				return usfm;
			if (chapterNum >= chapters.Count)
				return "";
			return chapterNum == 1 ? chapters[0] + chapters[1] : chapters[chapterNum];
		}

		/// <summary>
		/// Splits a book at its \c markers: item 0 is the text before the first chapter, item
		/// n the text of chapter n ("" for a chapter the book lacks). Throws when the chapters
		/// are out of order.
		/// </summary>
		public static List<string> SplitIntoChapters(string name, int bookNum, string usfm)
		{
			if (!TrySplitIntoChapters(usfm, out List<string> chapters))
				throw new ChapterizationException($"Chapters out of order in {Canon.BookNumberToId(bookNum)} of {name}");
			return chapters;
		}

		/// <summary>
		/// Splits a book at its \c markers as <see cref="SplitIntoChapters"/>; false when the
		/// chapters are out of order.
		/// </summary>
		public static bool TrySplitIntoChapters(string usfm, out List<string> chapters)
		{
			chapters = new List<string>();
			int start = 0;
			foreach (Match match in chapterRegex.Matches(usfm))
			{
				int chapter = int.Parse(match.Groups[1].Value);
				if (chapter < chapters.Count)
					return false;
				chapters.Add(usfm.Substring(start, match.Index - start));
				while (chapters.Count < chapter)
					chapters.Add("");
				start = match.Index;
			}
			chapters.Add(usfm.Substring(start));
			return true;
		}

		/// <summary>
		/// Writes the USFM of a chapter (0: the whole book; chapter 1 replaces the book's
		/// heading as well) under <paramref name="writeLock"/>, which must cover it; with no lock
		/// one is taken and released. A book the project lacked joins its books present (the
		/// settings are saved). Listeners hear of the change.
		/// </summary>
		public void PutText(int bookNum, int chapterNum, bool doMapOut, string text, WriteLock writeLock)
		{
			bool ownLock = writeLock == null;
			if (ownLock)
				writeLock = ObtainLock(bookNum, chapterNum) ?? throw new LockNotObtainedException(Name);
			try
			{
				writeLock.VerifyTextLock(this, bookNum, chapterNum);
				string book = text;
				if (chapterNum != 0)
				{
					List<string> chapters = SplitIntoChapters(Name, bookNum,
						GetText(new VerseRef(bookNum, 1, 0, Settings.Versification), false, false));
					while (chapters.Count <= chapterNum)
						chapters.Add("");
					if (chapterNum == 1)
						chapters[0] = "";
					chapters[chapterNum] = text;
					book = string.Concat(chapters);
				}
				string fileName = Settings.BookFileName(bookNum);
				FileManager.WriteFileCreatingBackup(fileName, path =>
				{
					using (BinaryWriter writer = FileManager.OpenFileForByteWrite(path))
						writer.Write(Settings.Encoder.Convert(book));
				});
				if (!Settings.BooksPresentSet.IsSelected(bookNum))
				{
					string flags = Settings.GetSetting("BooksPresent", "").PadRight(bookNum, '0');
					Settings.SetSetting("BooksPresent", flags.Remove(bookNum - 1, 1).Insert(bookNum - 1, "1"));
					Settings.Save(true);
				}
			}
			catch
			{
				if (ownLock)
					writeLock.Release();
				throw;
			}
			WriteScope changed = WriteScope.ProjectText(this, bookNum, chapterNum);
			if (ownLock)
				writeLock.ReleaseAndNotify(changed);
			else
				writeLock.NotifyChange(changed);
		}

		/// <summary>
		/// Obtains a write lock on a chapter (0: the whole book; book 0: all books) of the text;
		/// null when another holder keeps an overlapping lock.
		/// </summary>
		public WriteLock ObtainLock(int bookNum, int chapterNum, LockRequestHandler lockRequestHandler = null,
			bool quickFailDuringPrereleaseNotify = false)
		{
			return WriteLockManager.Default.ObtainLock(WriteScope.ProjectText(this, bookNum, chapterNum), Name,
				lockRequestHandler, quickFailDuringPrereleaseNotify);
		}

		/// <summary>
		/// Brings text into the Unicode normalization form the project's text is kept in
		/// (setting NormalizationForm).
		/// </summary>
		public string Normalize(string text, bool composed)
		{
			return StringUtils.Normalize(text, Settings.NormalizationForm, true);
		}

		/// <summary>The language of the project's text.</summary>
		public virtual ScrLanguage Language => language ?? (language = new ScrLanguage(this));

		/// <summary>Tells which characters of the project's language form words and which are punctuation.</summary>
		public CharacterCategorizer CharacterCategorizer => Language.CharacterCategorizer;


		/// <summary>
		/// Brings the texts of a selection into the normalization form of the project's text.
		/// </summary>
		public void Normalize(ScriptureSelection selection)
		{
			selection.SelectedText = Normalize(selection.SelectedText, true);
			selection.ContextBefore = Normalize(selection.ContextBefore, true);
			selection.ContextAfter = Normalize(selection.ContextAfter, true);
		}

		/// <summary>The name of the project's language (setting Language).</summary>
		public string DisplayLanguageName => Settings.GetSetting("Language", "");

		/// <summary>The names of the books in the project (BookNames.xml).</summary>
		public BookNames BookNames => new BookNames(this);

		/// <summary>The books present in the project.</summary>
		public BookSet BooksPresentSet => Settings.BooksPresentSet;
		/// <summary>The project's short name.</summary>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// The USFM of the whole book <paramref name="bookNum"/>; "" when the book is missing.
		/// </summary>
		public string GetText(int bookNum)
		{
			return GetText(new VerseRef(bookNum, 0, 0, Settings.Versification), false, false);
		}

		/// <summary>
		/// The ruby glosses of the project's text (RubyGlosses.xml).
		/// </summary>
		public Ruby.RubyGlossing RubyGlossing => Ruby.RubyGlossing.Get(this);

		private ProjectProgress.ProjectProgressInfo progress;

		/// <summary>
		/// The project's progress plan and its progress (ProjectProgress.xml), read once.
		/// </summary>
		public ProjectProgress.ProjectProgressInfo Progress => progress ?? (progress = new ProjectProgress.ProjectProgressInfo(this));

		/// <summary>
		/// The last chapter of the book that a user can be given to edit: the book's last chapter in
		/// the project's versification.
		/// </summary>
		public int GetLastChapterEditableByAnyUser(int bookNum)
		{
			return Settings.Versification.GetLastChapter(bookNum);
		}

		/// <summary>The project's study-bible additions, once read.</summary>
		protected readonly CachedValue<StudyBible.StudyBibleOperations> _studyBibleOperations =
			new CachedValue<StudyBible.StudyBibleOperations>();
		/// <summary>
		/// The study-bible additions of the project (StudyBibleAdditions.xml), read once.
		/// </summary>
		public StudyBible.StudyBibleOperations StudyBibleOperations =>
			_studyBibleOperations.Get(() => new StudyBible.StudyBibleOperations(this));

		/// <summary>
		/// The table that maps the project's stored text in before use; null: the project's text
		/// is used as stored (as <see cref="GetText(VerseRef, bool, bool)"/> reads it).
		/// </summary>
		public CCTable MapIn => null;

		/// <summary>
		/// The USFM with each no-break space character written as USFM's no-break space "~".
		/// </summary>
		public string FixNBSP(string usfm)
		{
			return usfm.Replace('\u00A0', '~');
		}

		/// <summary>
		/// True when the project is shared with others: its permissions name its users.
		/// </summary>
		public bool IsProjectShared => Permissions.HasPermissionsDefined;

		/// <summary>
		/// A value made on first use, or set beforehand.
		/// </summary>
		protected sealed class CachedValue<T> where T : class
		{
			private T value;

			/// <summary>The value; made by <paramref name="create"/> when not yet made or set.</summary>
			public T Get(System.Func<T> create)
			{
				return value ?? (value = create());
			}

			/// <summary>Sets the value.</summary>
			public void Set(T newValue)
			{
				value = newValue;
			}
		}
	}

	public static class ScrTextCollectionExtensions
	{
		/// <summary>
		/// Find all automatic transliteration projects which target the given Scripture project.
		/// </summary>
		public static IEnumerable<ScrText> AutomaticTransliterationScrTexts(ScrText scrText)
		{
			// Only limited projects are searched, and a project only counts if the current user is
			// an administrator or team member on it.
			return ScrTextCollection.ScrTexts(IncludeProjects.Limited).Where(
				(other, i) => other.Settings.TranslationInfo.Type ==
					ProjectType.TransliterationWithEncoder &&
					other.Settings.TranslationInfo.BaseScrText == scrText &&
					other.Permissions.AmAdministratorOrTeamMember);
		}
	}

	public class SerializableProjectDateDictionary : SerializableDictionary<HexId, System.DateTime>
	{
		public SerializableProjectDateDictionary()
		{
		}
	}
}
