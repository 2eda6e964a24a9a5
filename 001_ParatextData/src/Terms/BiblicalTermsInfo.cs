using System;
using System.IO;
using System.Text.RegularExpressions;
using NetLoc;
using PtxUtils;
using SIL.IO;

namespace Paratext.Data.Terms
{
	/// ------------------------------------------------------------------------------------
	/// <summary>
	/// This class is used to retrieve information about biblical terms in different languages.
	/// Paratext has a default list of about 1,500 terms in English and an alternative list of
	/// about 5,000 (or more with derived forms) terms in English. Biblical terms can also
	/// have renderings specified in the project language. The list of terms is determined by
	/// project owner (administrator) settings, but the renderings are determined independently
	/// by the user. Thus a user can edit another project's renderings, or the renderings for
	/// a biblical term list imported from an older version of Paratext.
	/// </summary>
	/// ------------------------------------------------------------------------------------
	public sealed class BiblicalTermsInfo
	{
		/// <summary>
		/// The name of the file containing a list of important biblical terms with glosses for some languages
		/// </summary>
		public const string majorTermsFileName = "BiblicalTerms.xml";
		/// <summary>
		/// The name of the file containing a comprehensive list of biblical terms
		/// </summary>
		public const string allTermsFileName = "AllBiblicalTerms.xml";
		/// <summary>
		/// The NT list of biblical terms whose semantic domains are based on the SIL NT domain analysis
		/// </summary>
		public const string silNtFileName = "BiblicalTermsSILNT.xml";
		/// <summary>
		/// The name of the file containing the classic Paratext NT terms list. Formerly used in Paratext 7.
		/// </summary>
		public const string pt6FileName = "BiblicalTermsP6NT.xml";
		/// <summary>
		/// The name of the file containing a user copy (mutable) of a term list. Obsolete.
		/// </summary>
		public const string myTermsFileName = "MyBiblicalTerms.xml";
		/// <summary>
		/// The name of the file containing a list of project biblical terms.
		/// </summary>
		public const string projectTermsFileName = "ProjectBiblicalTerms.xml";
		/// <summary>
		/// The name of the file containing the check List of biblical terms
		/// </summary>
		public const string numbersFileName = "Numbers.xml";
		/// <summary>
		/// The name of the file containing the younger/older sibling check list of biblical terms.
		/// </summary>
		public const string youngerOlderFileName = "YoungerOlderSibling.xml";
		/// <summary>
		/// The name of the file containing the inclusive/exclusive we check list of biblical terms.
		/// </summary>
		public const string weFilename = "InclusiveExclusiveWe.xml";

		/// <summary>
		/// The name of the file containing the Indonesian Languages Project's list of Biblical Terms.
		/// This is shipped with PT, but we need a separate file name to distinguish the SIL NT Bible Term
		/// list that used to be in these places.
		/// </summary>
		public const string indonesianFilename = "IndonesianBTList.xml";

		/// <summary>
		/// Folder under settings folder where biblical terms lists imported from other Paratext
		/// installations are stored.
		/// </summary>
		public const string ImportedFolder = "imported_terms";

		/// <summary>
		/// Separates the three parts of a settings string. ParameterString joins with the same
		/// character, so both must change together.
		/// </summary>
		private const char settingsSplitter = ':';
		/// <summary>
		/// Factory lists are read from Terms/Lists under the installation folder, not from the
		/// settings folder.
		/// </summary>
		private static readonly string dataPath = Platform.BaseDirectory;
		private static readonly string listPath = Path.Combine("Terms", "Lists");

		/// <summary>
		/// Base path for factory list files
		/// </summary>
		public static readonly string factoryFullListPath = Path.Combine(dataPath, listPath);

		private readonly ScrText scrText;
		private readonly string scrTextName;
		private readonly string fileName;
		private readonly Enum<BiblicalTermsListType> listType;
		/// <summary>
		/// Null means not yet loaded from the file. After a load attempt the value is "" when
		/// nothing was found, so the file is read at most once.
		/// </summary>
		private string displayString;
		private string descriptionString;

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="BiblicalTermsInfo"/> class.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public BiblicalTermsInfo(string fileName, ScrText scrText)
			: this(fileName, scrText, BiblicalTermsListType.Unknown)
		{
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="BiblicalTermsInfo"/> class.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public BiblicalTermsInfo(Enum<BiblicalTermsListType> listType)
			: this(null, null, listType)
		{
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="BiblicalTermsInfo"/> class.
		/// </summary>
		/// <param name="fileName">Name of the file containing the list of biblical terms.
		/// May be null if list type is not Project Biblical Terms</param>
		/// <param name="scrText">The SriText of the project that owns the list of biblical
		/// terms. Should be null unless the list is a project specific list.</param>
		/// <param name="listType">Type of the list</param>
		/// ------------------------------------------------------------------------------------
		public BiblicalTermsInfo(string fileName, ScrText scrText, Enum<BiblicalTermsListType> listType)
		{
			// Null becomes "" so the ListType and FileName fallbacks see no file name.
			this.fileName = fileName ?? "";
			this.scrText = scrText;
			// The name is captured now and does not follow later changes to the project.
			scrTextName = scrText != null ? scrText.Name : "";
			this.listType = listType;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="BiblicalTermsInfo"/> class from a string encoding of a biblical
		/// term list, used for saving all biblical term list lists in a project or for saving the
		/// selected biblicalTermList. See also <see cref="ParameterString"/>, which produces the appropriate string
		/// for this constructor.
		/// </summary>
		/// <param name="owningScrText">Project _owning_ the biblical term list. This is the Biblical Term project
		/// for a master biblical term list or the project which owns an Other Project Biblical Terms list.</param>
		/// <param name="btSettingsString">String which encodes information for identifying a biblical
		/// term list; will be split into three parts: a biblicalTermListType, the name of the project
		/// containing a master list, or the name of the project whose assessment folder contains an
		/// Other Project list; and the file name of the list as stored in that project
		/// (if there is an owning project) or in the Terms/Lists folder of the installation.</param>
		/// ------------------------------------------------------------------------------------
		public BiblicalTermsInfo(ScrText owningScrText, string btSettingsString)
		{
			// A count of 3 leaves any further colons inside the file name part.
			// "Project:ABC:ProjectBiblicalTerms.xml" splits into type, project name and file name.
			// A null string throws NullReferenceException.
			string[] splitParameterSettings = btSettingsString.Split(new[] { settingsSplitter }, 3);
			// A missing or empty type part means the Major list.
			if (splitParameterSettings.Length != 0 && !String.IsNullOrEmpty(splitParameterSettings[0]))
				listType = new Enum<BiblicalTermsListType>(splitParameterSettings[0]);
			else
				listType = BiblicalTermsListType.Major;

			// Parts that are missing or empty leave scrText, scrTextName and fileName null here,
			// while the other constructors store "" for the names.
			if (splitParameterSettings.Length > 1 && !String.IsNullOrEmpty(splitParameterSettings[1]))
			{
				scrTextName = splitParameterSettings[1];
				// The owning project is reused when its name matches; any other name is looked up
				// in the project collection.
				scrText = (scrTextName == (owningScrText != null ? owningScrText.Name : null)
					? owningScrText
					: ScrTextCollection.Find(scrTextName));
			}

			if (splitParameterSettings.Length > 2 && !String.IsNullOrEmpty(splitParameterSettings[2]))
				fileName = splitParameterSettings[2];

		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the ScrText of the project. It will be non-null only if the list in use is a
		/// project specific list.
		/// </summary>
		/// <value>The ScrText.</value>
		/// ------------------------------------------------------------------------------------
		public ScrText ScrText
		{
			get { return scrText; }
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the name of the scr text. This property may have a value even it the the
		/// ScrText is null.
		/// </summary>
		/// <value>The name of the scr text.</value>
		/// ------------------------------------------------------------------------------------
		public string ScrTextName
		{
			get { return scrTextName; }
		}

		/// <summary>
		/// Type of the list
		/// </summary>
		public Enum<BiblicalTermsListType> ListType
		{
			get
			{
				// An explicit type wins. Only Unknown is inferred, from an exact, case-sensitive
				// match of the bare file name. OtherProject, OtherUser and ImportedList are never
				// inferred.
				if (listType != BiblicalTermsListType.Unknown)
					return listType;

				switch (fileName)
				{
					case numbersFileName:
					case youngerOlderFileName:
					case weFilename:
						return BiblicalTermsListType.CheckList;
					case majorTermsFileName:
						return BiblicalTermsListType.Major;
					case allTermsFileName:
						return BiblicalTermsListType.All;
					case silNtFileName:
						return BiblicalTermsListType.SilNt;
					case indonesianFilename:
						return BiblicalTermsListType.IndSilNt;
					case pt6FileName:
						return BiblicalTermsListType.Pt6;
					case myTermsFileName:
						return BiblicalTermsListType.My;
					case projectTermsFileName:
						return BiblicalTermsListType.Project;
					default:
						return BiblicalTermsListType.Unknown;
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the full path of the file for reading when the biblical term list is not a
		/// project specific list.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string FullPath
		{
			get
			{
				// Factory lists resolve under the installation folder, while IndSilNt, My,
				// OtherUser and ImportedList resolve under the settings folder. Project returns a
				// bare name and OtherProject the stored name as is; when not rooted, these are
				// read through the owning project's file manager.
				Enum<BiblicalTermsListType> type = ListType;
				if (type == BiblicalTermsListType.All)
					return Path.Combine(factoryFullListPath, allTermsFileName);
				if (type == BiblicalTermsListType.Major)
					return Path.Combine(factoryFullListPath, majorTermsFileName);
				if (type == BiblicalTermsListType.SilNt)
					return Path.Combine(factoryFullListPath, silNtFileName);
				if (type == BiblicalTermsListType.IndSilNt)
					return Path.Combine(ScrTextCollection.SettingsDirectory, indonesianFilename);
				if (type == BiblicalTermsListType.Pt6)
					return Path.Combine(factoryFullListPath, pt6FileName);
				if (type == BiblicalTermsListType.My)
					return Path.Combine(ScrTextCollection.SettingsDirectory, myTermsFileName);
				if (type == BiblicalTermsListType.Project)
					return projectTermsFileName;
				if (type == BiblicalTermsListType.OtherProject)
				{
					if (String.IsNullOrEmpty(fileName))
						throw new InvalidOperationException("Can not get the full path of a Other Project Biblical Terms without a file name");
					return fileName;
				}
				if (type == BiblicalTermsListType.OtherUser)
				{
					if (String.IsNullOrEmpty(fileName))
						throw new InvalidOperationException("Can not get the full path of a Other User Biblical Terms without a file name");
					return Path.Combine(ScrTextCollection.SettingsDirectory, fileName);
				}
				if (type == BiblicalTermsListType.CheckList)
				{
					if (String.IsNullOrEmpty(fileName))
						throw new InvalidOperationException("Can not get the full path of a Check List Biblical Terms without a file name");
					return Path.Combine(factoryFullListPath, fileName);
				}
				if (type == BiblicalTermsListType.ImportedList)
					return Path.Combine(ScrTextCollection.SettingsDirectory, ImportedFolder, fileName);
				// Unknown, and any type not handled above, cannot be located.
				throw new InvalidOperationException("Can not get path for list type " + type);
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the name of the file where the list of biblical terms is store.
		/// </summary>
		/// <value>The name of the file containing the list of biblical terms.</value>
		/// <exception cref="System.InvalidOperationException">
		/// Thrown for a project owner biblical terms list or a check list with no file name
		/// or for an unknown or magic value biblical term list type.
		/// </exception>
		/// ------------------------------------------------------------------------------------
		public string FileName
		{
			get
			{
				// A stored file name always takes precedence, even for types that have a standard
				// name.
				if (!String.IsNullOrEmpty(fileName))
					return fileName;

				Enum<BiblicalTermsListType> type = ListType;
				if (type == BiblicalTermsListType.All)
					return allTermsFileName;
				if (type == BiblicalTermsListType.Major)
					return majorTermsFileName;
				if (type == BiblicalTermsListType.SilNt)
					return silNtFileName;
				if (type == BiblicalTermsListType.IndSilNt)
					return indonesianFilename;
				if (type == BiblicalTermsListType.Pt6)
					return pt6FileName;
				if (type == BiblicalTermsListType.My)
					return myTermsFileName;
				if (type == BiblicalTermsListType.Project)
					return projectTermsFileName;
				// These types have no standard name, so a stored one is required. ImportedList and
				// Unknown reach the final throw.
				if (type == BiblicalTermsListType.OtherProject)
					throw new InvalidOperationException("Can not guess the file name of an Other Project Biblical Terms");
				if (type == BiblicalTermsListType.OtherUser)
					throw new InvalidOperationException("Can not guess the file name of an Other User Biblical Terms");
				if (type == BiblicalTermsListType.CheckList)
					throw new InvalidOperationException("Can not guess the file name of a Check List Biblical Terms");
				throw new InvalidOperationException("Can not get file name for list type " + type);
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the display text to be shown for the biblical terms list (not the
		/// description). This typically is read from the values stored in the XML file for
		/// the list but for factory-supplied lists the value already be known and doesn't
		/// need to be read from the XML file (although if it is read from the file, it should
		/// be the same).
		/// </summary>
		/// <value>The display text.</value>
		/// ------------------------------------------------------------------------------------
		public string Display
		{
			get
			{
				// Built-in types get a fixed localized caption without touching the file; only the
				// other types read the caption from the file.
				Enum<BiblicalTermsListType> type = ListType;
				if (type == BiblicalTermsListType.Major)
					return NetLoc.Localizer.Str("BiblicalTermsInfo_1", "Major Biblical Terms");
				if (type == BiblicalTermsListType.All)
					return NetLoc.Localizer.Str("BiblicalTermsInfo_2", "All Biblical Terms");
				if (type == BiblicalTermsListType.SilNt)
					return NetLoc.Localizer.Str("BiblicalTermsInfo_3", "Major Biblical Terms (SIL Semantic Domains)");
				if (type == BiblicalTermsListType.IndSilNt)
					return NetLoc.Localizer.Str("BiblicalTermsInfo_4", "Marlow Biblical Terms (SIL)");
				if (type == BiblicalTermsListType.Pt6)
					return NetLoc.Localizer.Str("BiblicalTermsInfo_5", "NT Key Biblical Terms (SIL)");
				if (type == BiblicalTermsListType.My)
					return NetLoc.Localizer.Str("BiblicalTermsInfo_6", "My Biblical Terms");
				if (type == BiblicalTermsListType.Project)
					return string.Format(Localizer.Str("BiblicalTermsInfo_7", "{0} Project Biblical Terms"), ScrTextName);
				if (type == BiblicalTermsListType.CheckList)
				{
					// FileName throws if a check list has no file name. Any name other than the
					// numbers and siblings files is labelled as the pronouns list.
					switch (FileName)
					{
						case numbersFileName:
							return NetLoc.Localizer.Str("BiblicalTermsInfo_8", "Numbers");
						case youngerOlderFileName:
							return NetLoc.Localizer.Str("BiblicalTermsInfo_9", "Younger/Older Siblings");
						default:
							return NetLoc.Localizer.Str("BiblicalTermsInfo_10", "Inclusive/Exclusive Pronouns");
					}
				}
				// The caption comes from the file name, e.g. "Greek.xml" gives "Greek (imported)"
				// in English.
				if (type == BiblicalTermsListType.ImportedList)
					return Path.GetFileNameWithoutExtension(FileName) + NetLoc.Localizer.Str("BiblicalTermsInfo_11", " (imported)");

				// Loads once; a failed or empty load leaves "" and is not retried.
				if (displayString == null)
					LoadDescriptionAndCaptionFromFile();

				// Falls back to the file name without extension when the file gives no caption.
				if (String.IsNullOrEmpty(displayString))
					return Path.GetFileNameWithoutExtension(FileName);

				return displayString;
			}
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the parameter string, used for saving the biblical terms list in the settings.
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string ParameterString =>
			ListType + ":" + (ScrText?.Name ?? ScrTextName) + ":" + FileName;

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the description. This typically is read from the values stored in the XML file
		/// for the list but for factory-supplied lists the value already be known and doesn't
		/// need to be read from the XML file (although if it is read from the file, it should
		/// be the same).
		/// </summary>
		/// ------------------------------------------------------------------------------------
		public string GetDescription(string currentScrTextName, HexId currentScrTextId)
		{
			// currentScrTextName and currentScrTextId are used only for the Project type.
			Enum<BiblicalTermsListType> type = ListType;
			if (type == BiblicalTermsListType.Major)
				return Localizer.Str("BiblicalTermsInfo_12",
					"A list of important Greek, Hebrew, and Aramaic words. This is the only list with glosses available in languages other than English. For the New Testament, there are more than 1,500 terms and 200 additional senses of meaning for the terms. Terms are classified by category and semantic domain.");
			if (type == BiblicalTermsListType.All)
				return Localizer.Str("BiblicalTermsInfo_13",
					"A comprehensive list of every Greek, Hebrew, and Aramaic word that occurs 500 times or less. For the New Testament, there are more than 5000 words. The words in this list do not have senses, categories, or semantic domains.");
			if (type == BiblicalTermsListType.SilNt)
				return Localizer.Str("BiblicalTermsInfo_14",
					"Major Biblical Terms (SIL Semantic Domains)");
			if (type == BiblicalTermsListType.IndSilNt)
				return Localizer.Str("BiblicalTermsInfo_15",
					"Marlow Biblical Terms (SIL)");
			if (type == BiblicalTermsListType.Pt6)
				return Localizer.Str("BiblicalTermsInfo_16",
					"A list of concepts in the New Testament that have particular theological importance for translators. There are more than 100 terms divided into about 800 senses. This is the list that came with Paratext 6. You must use this list if you have entered renderings in Paratext 6 and you wish to access them in Paratext 7 or later.");
			if (type == BiblicalTermsListType.My)
				return Localizer.Str("BiblicalTermsInfo_17",
					"An obsolete list from Paratext 7.3 that is superceded by Project Biblical Terms.");
			if (type == BiblicalTermsListType.Project)
			{
				string owningScrTextName = ScrTextName;
				// When the owning project is present and is the current project, the list
				// gets the short text. Otherwise {0} is the owning project and {1} the current
				// one, to make clear that renderings come from the current project.
				if (scrText != null && scrText.Guid == currentScrTextId)
					return Localizer.Str("BiblicalTermsInfo_18",
						"A custom list of biblical terms to which the project administrator can add terms from one or more built-in lists.");
				return string.Format(Localizer.Str("BiblicalTermsInfo_19",
					"A custom list of biblical terms to which the {0} project administrator has added terms from one or more built-in lists. If you select this item you will see only these terms BUT the renderings for these terms will still be taken from the {1} project, not the {0} project."), owningScrTextName, currentScrTextName);
			}
			if (type == BiblicalTermsListType.CheckList)
			{
				// Any check list file other than numbers and inclusive/exclusive gets the siblings
				// text.
				switch (FileName)
				{
					case numbersFileName:
						return Localizer.Str("BiblicalTermsInfo_20",
							"A list of verses in the New Testament containing a number or a measurement. For example, Matthew 14:20: \"And they took up twelve baskets full of the broken pieces left over.\"");
					case weFilename:
						return Localizer.Str("BiblicalTermsInfo_21",
							"A list of verses in the New Testament containing inclusive or exclusive use of pronouns. Inclusive pronouns are when the speaker includes the person addressed. For example, the Sadducees' words to Jesus in Matthew 22:24: \"Moses told us\". Exclusive pronouns are when the speaker excludes the person addressed. For example, the disciples words to Jesus in Matthew 13:36: \"Explain to us the parable\".");
					default:
						return Localizer.Str("BiblicalTermsInfo_22",
							"A list of verses in the New Testament containing sibling relationships. For example, Jesus' words in John 11:23: \"Your brother will rise again.\"");
				}
			}
			if (type == BiblicalTermsListType.ImportedList)
				return string.Format(Localizer.Str("BiblicalTermsInfo_23", "{0} (imported)"), Path.GetFileNameWithoutExtension(FileName));

			// Shares the single load with Display; whichever is read first fills both strings.
			if (descriptionString == null)
				LoadDescriptionAndCaptionFromFile();

			if (String.IsNullOrEmpty(descriptionString))
				return Localizer.Str("BiblicalTermsInfo_24", "No further description available.");

			return descriptionString;
		}

		/// ------------------------------------------------------------------------------------
		public override int GetHashCode()
		{
			// Hash and equality both rest on the localized Display text, so lists with the same
			// caption are equal and both values follow the UI language.
			return Display.GetHashCode();
		}

		/// ------------------------------------------------------------------------------------
		public override bool Equals(object obj)
		{
			// A plain string equals this object when it matches Display.
			if (obj is string)
				return (string)obj == Display;

			BiblicalTermsInfo other = obj as BiblicalTermsInfo;
			return other != null && other.Display == Display;
		}

		/// ------------------------------------------------------------------------------------
		public override string ToString()
		{
			return Display;
		}

		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Loads the description, caption, and other caption information from the biblical
		/// terms file
		/// </summary>
		/// ------------------------------------------------------------------------------------
		private void LoadDescriptionAndCaptionFromFile()
		{
			// Any error in resolving the path or reading goes through IgnoreErrors, including
			// FullPath throwing for a type it cannot locate. Per the message passed in, caption
			// and description then fall back to defaults.
			string fileDump = ErrorUtils.IgnoreErrors("Will use default value if read fails",
				() => {
					string path = FullPath;
					// Rooted paths are read from disk. Relative ones (Project, and OtherProject
					// names) are read from the owning project's FileManager, which needs scrText
					// to be set.
					if (Path.IsPathRooted(path))
						return File.Exists(path) ? RobustFile.ReadAllText(path) : null;

					return scrText.FileManager.Exists(path)
						? scrText.FileManager.ReadAllText(path)
						: null;
				});

			// A missing file yields "" rather than null, which marks the load as done.
			descriptionString = (fileDump != null ? GetDescriptionInStr(fileDump) : "");
			displayString = (fileDump != null ? GetCaptionInStr(fileDump) : "");
		}

		/// <summary>
		/// Without RegexOptions.Singleline '.' stops at line breaks, so only a single-line element
		/// matches. The first such element is used and its text is returned raw, with XML entities
		/// such as &amp;amp; not decoded. Greedy .* runs to the last closing tag on that line.
		/// </summary>
		private static readonly Regex getDescriptionRegex =
			new Regex("<Description>(?<desc>.*)</Description>", RegexOptions.Compiled);
		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the description text from the specified string (which presumably was read from
		/// the file).
		/// </summary>
		/// ------------------------------------------------------------------------------------
		private static string GetDescriptionInStr(string fileDump)
		{
			Match descriptionMatch = getDescriptionRegex.Match(fileDump);
			if (!descriptionMatch.Success)
				return "";

			return descriptionMatch.Groups["desc"].Value;
		}

		/// <summary>
		/// Follows the same single-line, first-match, raw-text rules as the description pattern.
		/// </summary>
		private static readonly Regex getCaptionRegex =
			new Regex("<Caption>(?<cap>.*)</Caption>", RegexOptions.Compiled);
		/// ------------------------------------------------------------------------------------
		/// <summary>
		/// Gets the caption text from the specified string (which presumably was read from
		/// the file).
		/// </summary>
		/// ------------------------------------------------------------------------------------
		private static string GetCaptionInStr(string fileDump)
		{
			Match captionMatch = getCaptionRegex.Match(fileDump);
			if (!captionMatch.Success)
				return "";

			return captionMatch.Groups["cap"].Value;
		}
	}
}
