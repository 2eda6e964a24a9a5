using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Paratext.Data.Encodings;
using Paratext.Data.Languages;
using Paratext.Data.ProjectFileAccess;
using SIL.Scripture;

namespace Paratext.Data.ProjectSettingsAccess
{
	/// <summary>
	/// The settings of a project, kept in its Settings.xml: a <c>&lt;ScriptureText&gt;</c>
	/// element with one child element per setting (Name, FullName, Guid, Versification,
	/// BooksPresent, FileNamePrePart, FileNameBookNameForm, FileNamePostPart, LanguageIsoCode,
	/// Encoding, TranslationInfo, StyleSheet, ...).
	/// </summary>
	public class ProjectSettings
	{
		internal const string fileName = "Settings.xml";

		/// <summary>The project's file manager, through which Settings.xml is read and written.</summary>
		protected readonly ProjectFileManager fileManager;
		private readonly ScrText scrText;
		private readonly XElement root;

		/// <summary>
		/// Reads the settings of <paramref name="scrText"/>; a missing Settings.xml throws a
		/// <see cref="ProjectLoadException"/> unless <paramref name="ignoreFileMissing"/>.
		/// </summary>
		public ProjectSettings(ScrText scrText, bool ignoreFileMissing)
		{
			this.scrText = scrText;
			fileManager = scrText.FileManager;
			if (fileManager.Exists(fileName))
				root = XElement.Parse(fileManager.ReadAllText(fileName));
			else if (ignoreFileMissing)
				root = new XElement("ScriptureText");
			else
				throw new ProjectLoadException("No " + fileName + " in project " + scrText.Name, UnsupportedReason.Unspecified);
		}

		/// <summary>
		/// The value of a setting, <paramref name="defaultValue"/> when it is not set.
		/// </summary>
		public string GetSetting(string name, string defaultValue)
		{
			return root.Element(name)?.Value ?? defaultValue;
		}

		/// <summary>
		/// Sets a setting (null removes it); <see cref="Save"/> writes it.
		/// </summary>
		public virtual void SetSetting(string name, string value)
		{
			if (value == null)
				root.Element(name)?.Remove();
			else
				root.SetElementValue(name, value);
		}

		/// <summary>
		/// Writes Settings.xml under a lock on the file; listeners hear of the change when
		/// <paramref name="notify"/>.
		/// </summary>
		public void Save(bool notify)
		{
			WriteScope scope = WriteScope.ProjectFile(scrText, fileName);
			WriteLock writeLock = WriteLockManager.Default.ObtainLock(scope, nameof(ProjectSettings)) ??
				throw new LockNotObtainedException(scrText.Name);
			try
			{
				fileManager.WriteAllText(fileName, root.ToString());
			}
			finally
			{
				if (notify)
					writeLock.ReleaseAndNotify();
				else
					writeLock.Release();
			}
		}

		/// <summary>The project's short name.</summary>
		public string Name => GetSetting("Name", scrText.Name);

		/// <summary>The project's full name.</summary>
		public virtual string FullName => GetSetting("FullName", "");

		/// <summary>The project's id, null when not set.</summary>
		public HexId Guid => HexId.FromStrSafe(GetSetting("Guid", null));

		/// <summary>True when the project may be edited.</summary>
		public virtual bool Editable
		{
			get { return GetSetting("Editable", "T") != "F"; }
			set { SetSetting("Editable", value ? "T" : "F"); }
		}

		/// <summary>True when the project is a resource kept in a zip file.</summary>
		public virtual bool IsZippedResource => false;

		/// <summary>
		/// The versification (stored as the number of its <see cref="ScrVersType"/>; English when
		/// not set).
		/// </summary>
		public ScrVers Versification
		{
			get
			{
				int.TryParse(GetSetting("Versification", ""), out int type);
				return type == 0 ? ScrVers.English : new ScrVers((ScrVersType)type);
			}
		}

		/// <summary>
		/// The books present, stored as a string of 0/1 flags, the first for book 1.
		/// </summary>
		public BookSet BooksPresentSet
		{
			get
			{
				string flags = GetSetting("BooksPresent", "");
				return new BookSet(Enumerable.Range(1, flags.Length).Where(book => flags[book - 1] == '1'));
			}
		}

		/// <summary>
		/// The file name of a book: FileNamePrePart, then FileNameBookNameForm with its book
		/// number ("41") and book id ("MAT") put in, then FileNamePostPart; with
		/// <paramref name="fullPath"/>, its full path in the project's folder.
		/// </summary>
		public string BookFileName(int bookNum, bool fullPath = false)
		{
			string form = GetSetting("FileNameBookNameForm", "41MAT");
			string name = form.Replace("MAT", Canon.BookNumberToId(bookNum)).Replace("41", BookFileNumber(bookNum));
			name = GetSetting("FileNamePrePart", "") + name + GetSetting("FileNamePostPart", ".SFM");
			return fullPath ? Path.Combine(scrText.Directory, name) : name;
		}

		/// <summary>The project's translation kind and base project.</summary>
		public TranslationInfo TranslationInfo => new TranslationInfo(GetSetting("TranslationInfo", "Standard::"));

		/// <summary>True when text may hold invisible characters (zero-width joiners and the like).</summary>
		public bool AllowInvisibleChars => GetSetting("AllowInvisibleChars", "F") == "T";

		/// <summary>
		/// The name of the project's stylesheet file ("usfm.sty" when not set).
		/// </summary>
		internal string DefaultStylesheetFileName => Path.GetFileName(GetSetting("StyleSheet", "usfm.sty"));

		/// <summary>
		/// The number a book has in file names: books 1-39 their own number, from book 40 one
		/// more (MAT is 41), from 99 a letter and a digit (A0, A1, ...).
		/// </summary>
		private static string BookFileNumber(int bookNum)
		{
			if (bookNum < 40)
				return bookNum.ToString("00");
			if (bookNum < 99)
				return (bookNum + 1).ToString();
			return (char)('A' + (bookNum - 99) / 10) + ((bookNum - 99) % 10).ToString();
		}

		/// <summary>
		/// The encoder of the book files: the code page of setting Encoding (65001, UTF-8, when
		/// not set).
		/// </summary>
		public StringEncoder Encoder => StringEncoders.GetEncoder(int.Parse(GetSetting("Encoding", "65001")));

		/// <summary>
		/// The language of the text, from setting LanguageIsoCode ("code:script:region:variant");
		/// an empty id when not set.
		/// </summary>
		public LanguageId LanguageID => new LanguageId(GetSetting("LanguageIsoCode", null));

		/// <summary>
		/// True when the DBL metadata of a zipped resource must be checked on opening
		/// (setting RequiresDBLCheck, "T"; not by default).
		/// </summary>
		public bool RequiresDBLCheck => GetSetting("RequiresDBLCheck", "F") == "T";

		/// <summary>True for a study Bible additions project.</summary>
		public bool IsStudyBibleAdditions => TranslationInfo.Type == ProjectType.StudyBibleAdditions;

		/// <summary>The marks between the verses of a range (setting RangeIndicator, "-").</summary>
		public IEnumerable<string> VerseRangeSeparatorList => new[] { GetSetting("RangeIndicator", "-") };

		/// <summary>The mark between chapter and verse (setting ChapterVerseSeparator, ":").</summary>
		public string ChapterVerseSeparator => GetSetting("ChapterVerseSeparator", ":");

		/// <summary>
		/// The lexical project (of another application) this project is associated with.
		/// </summary>
		public AssociatedLexicalProject AssociatedLexicalProject =>
			new AssociatedLexicalProject(GetSetting("AssociatedLexicalProject", ""));

		/// <summary>
		/// The word prefixes of the language (setting WordPrefixes, separated by spaces); a prefix
		/// may list alternatives separated by "/".
		/// </summary>
		public List<string> WordPrefixesList =>
			GetSetting("WordPrefixes", "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

		/// <summary>
		/// The word suffixes of the language (setting WordSuffixes, separated by spaces); a suffix
		/// may list alternatives separated by "/", or be a rule with "&amp;" standing for the word.
		/// </summary>
		public List<string> WordSuffixesList =>
			GetSetting("WordSuffixes", "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

		/// <summary>
		/// The biblical terms list the project uses, from setting BiblicalTermsListSetting
		/// ("type:project:file"); the Major list when not set.
		/// </summary>
		public Terms.BiblicalTermsInfo BiblicalTermsListInfo =>
			new Terms.BiblicalTermsInfo(scrText, GetSetting("BiblicalTermsListSetting", "Major::BiblicalTerms.xml"));

		/// <summary>
		/// The books whose files are in the project's own folder (a study-bible additions project
		/// takes the others from its base project).
		/// </summary>
		public BookSet LocalBooksPresentSet =>
			new BookSet(Canon.AllBookNumbers.Where(book => scrText.FileManager.Exists(BookFileName(book))));

		/// <summary>
		/// The Unicode normalization form of the project's text (setting NormalizationForm; NFC
		/// when not set).
		/// </summary>
		public PtxUtils.ProjectNormalization NormalizationForm =>
			Enum.TryParse(GetSetting("NormalizationForm", "NFC"), out PtxUtils.ProjectNormalization form) ? form : PtxUtils.ProjectNormalization.NFC;

		/// <summary>
		/// The books whose parallel passages are checked (setting ParallelPassagesBooks); none
		/// means all.
		/// </summary>
		public BookSet ParallelPassagesBooks
		{
			get { return new BookSet(GetSetting("ParallelPassagesBooks", "")); }
			set { SetSetting("ParallelPassagesBooks", value.Books); }
		}

		/// <summary>
		/// The short name of the model project of the interlinear glosses (setting InterlinearModelText).
		/// </summary>
		public string InterlinearModelText
		{
			get => GetSetting("InterlinearModelText", "");
			set => SetSetting("InterlinearModelText", value);
		}

		/// <summary>
		/// The id of the model project of the interlinear glosses (setting InterlinearModelTextId).
		/// </summary>
		public HexId InterlinearModelTextId
		{
			get => HexId.FromStrSafe(GetSetting("InterlinearModelTextId", null));
			set => SetSetting("InterlinearModelTextId", value?.ToString());
		}

		/// <summary>
		/// The users whose old interlinear settings have been turned into interlinear setups
		/// (setting InterlinearConversionCompletedBy, names separated by ","). Changing the list
		/// returned changes no setting: assign it back.
		/// </summary>
		public List<string> InterlinearConversionCompletedBy
		{
			get => GetSetting("InterlinearConversionCompletedBy", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
			set => SetSetting("InterlinearConversionCompletedBy", string.Join(",", value));
		}

		/// <summary>
		/// The names of the settings that start with <paramref name="prefix"/>.
		/// </summary>
		public IEnumerable<string> GetSettingNamesMatchingPrefix(string prefix)
		{
			return root.Elements().Select(e => e.Name.LocalName).Where(n => n.StartsWith(prefix, StringComparison.Ordinal)).ToList();
		}

		/// <summary>
		/// The name of the project's file describing its language (LDML): the language id with
		/// the extension ".ldml".
		/// </summary>
		public string LdmlFileName => LanguageID.Id + ".ldml";

		/// <summary>
		/// Code pages of text encodings, to compare with <see cref="Encoder"/>.
		/// </summary>
		public static class Encode
		{
			/// <summary>UTF-8.</summary>
			public const int UTF8 = 65001;
		}

		/// <summary>
		/// The project these settings belong to.
		/// </summary>
		public ScrText ScrText => scrText;

		/// <summary>
		/// The number of the book whose file (as <see cref="BookFileName"/> names it, case
		/// ignored) is <paramref name="fileName"/> (its folder ignored); 0 when it is no book's file.
		/// </summary>
		public int GetBookNumberFromFilename(string fileName)
		{
			return Canon.AllBookNumbers.FirstOrDefault(book => string.Equals(BookFileName(book), Path.GetFileName(fileName), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// True for the settings of a resource read from an XML resource file.
		/// </summary>
		public bool IsXmlResource => scrText is XmlResourceScrText;

		/// <summary>The versions of USFM a project's text can follow.</summary>
		public enum Usfm
		{
			/// <summary>USFM 2 (the text as Paratext 7 kept it).</summary>
			Version2 = 2,
			/// <summary>USFM 3.</summary>
			Version3 = 3
		}

		/// <summary>The version of USFM of the project's text (setting UsfmVersion; 3 when not set).</summary>
		public Usfm UsfmVersion => GetSetting("UsfmVersion", "3") == "2" ? Usfm.Version2 : Usfm.Version3;
	}
}
