/*
 * Wraps one Biblical Terms list behind the BiblicalTermsData interface, whose backends are a
 * read-only factory list read from XML, a user list in the settings directory, a list stored in a
 * project, and an in-memory list built for export. GetBiblicalTerms picks the backend from the
 * list type, and backends come from caches, so separate wrappers for the same list share one
 * loaded BiblicalTermsList and compare equal. Term lookups by lemma or reference go through
 * dictionaries built lazily from the terms and dropped whenever a persisted list is read or
 * written. Every edit runs inside the backend's UpdateLock, which throws for factory lists.
 * GetAllBtLists builds the set of lists a user can choose from the factory folder, the settings
 * directory and projects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NetLoc;
using PtxUtils;
using PtxUtils.Progress;
using PtxUtils.Xml;
using SIL.Scripture;

namespace Paratext.Data.Terms
{
	public class BiblicalTerms
	{
		/// <summary>
		/// Captures everything before a final hyphen that is followed by a digit and then digits or
		/// word characters, so "abc-1" and "abc-2a" both yield "abc", and "x-1-2" yields "x-1"
		/// because the greedy group keeps every earlier hyphen.
		/// </summary>
		private static Regex senseNbrPattern = new Regex( @"^(.+)-\d[\d\w]*$", RegexOptions.Compiled);

		#region Static Constructor to Create Deserialization Rules

		/// <summary>
		/// Registers how Memento turns a BiblicalTermsList's XML into an object: the versification,
		/// the caption and description, and all Term elements, which are deserialized in parallel
		/// and then stored in SerializableTerms as one list. Being a static constructor, it runs
		/// once before the first use of BiblicalTerms' static members or instances, and so before
		/// GetBiblicalTerms can load a list.
		/// </summary>
		static BiblicalTerms()
		{
			XmlParallelDeserializer<BiblicalTermsList> deserializer = new XmlParallelDeserializer<BiblicalTermsList>();

			deserializer.AddDeserializingRule<ScrVers>("Versification", delegate(BiblicalTermsList obj, object value)
			{
				obj.Versification = (ScrVers) value;
			});
			deserializer.AddParallelDeserializingRule<Term>("Term", delegate(BiblicalTermsList obj, object[] objects)
			{
				obj.SerializableTerms = objects.Cast<Term>().ToList();
			});
			deserializer.AddSimpleRule<string>("Caption", delegate(BiblicalTermsList obj, object value)
			{
				obj.Caption = (string) value;
			});
			deserializer.AddSimpleRule<string>("Description", delegate(BiblicalTermsList obj, object value)
			{
				obj.Description = (string) value;
			});
			Memento.AddParallelDeserializer(deserializer);
		}

		#endregion

		/// <summary>
		/// The contract each storage backend fulfils, so that BiblicalTerms can read and edit a
		/// list without knowing where it is stored.
		/// </summary>
		protected interface BiblicalTermsData
		{
			BiblicalTermsInfo BtInfo { get; }
			bool IsEditable { get; }
			bool CanContainDomainsOrCategories { get; }
			BiblicalTermsList List { get; }
			WriteScope WriteScope { get; }
			Dictionary<string, List<Term>> LemmaDictionary { get; }
			Dictionary<string, Term> ReferenceDictionary { get; }
			void Save();
			/// <summary>
			/// Edits are made while the returned lock is held and end when it is disposed; the
			/// backends here throw, return a lock that does nothing, or inherit the persisted-file
			/// behaviour.
			/// </summary>
			PersistedFileLock UpdateLock(bool assumeDataModified = true);
		}

		// Represents the BiblicalTerms Factory List being used
		private sealed class FactoryBiblicalTermsData : BiblicalTermsData
		{
			/// <summary>
			/// Keyed by the list's full path, so repeated requests for the same factory file reuse
			/// one loaded instance while it stays in the cache.
			/// </summary>
			private static readonly WeakMRUCache<string, FactoryBiblicalTermsData> factoryDataCache =
				new WeakMRUCache<string, FactoryBiblicalTermsData>();

			private readonly BiblicalTermsInfo btInfo;
			private BiblicalTermsList btList;
			private Dictionary<string, List<Term>> lemmaDictionary;
			private Dictionary<string, Term> referenceDictionary;

			/// <summary>
			/// Loads at construction. If the list holds duplicate terms, all of them are traced,
			/// and an alert that shows at most the first 10 is queued with ShowLater.
			/// </summary>
			private FactoryBiblicalTermsData(BiblicalTermsInfo btInfo)
			{
				this.btInfo = btInfo;
				Load();
				if (List.DuplicatedTerms.Count > 0)
				{
					// Show first 10 terms in the list
					string subsetOfDuplicates = string.Join("\n", List.DuplicatedTerms.Take(10));
					Trace.TraceWarning($"Found duplicate biblical terms in list {btInfo.Display}:");
					Trace.TraceWarning(string.Join("\n", List.DuplicatedTerms));
					
					Alert.ShowLater(string.Format(Localizer.Str("BiblicalTerms_2",
						"{0} duplicate Biblical Terms were found in this Biblical Terms List:\n{1}.\nUp to 10 of the duplicated entries are shown below. Please notify the Paratext developers of this problem.\n{2}"),
						List.DuplicatedTerms.Count, btInfo.Display, subsetOfDuplicates), Localizer.Str("BiblicalTerms_3", "Paratext"), AlertLevel.Warning);
				}
			}
			
			public static FactoryBiblicalTermsData Get(BiblicalTermsInfo btInfo)
			{
				// A check list is identified only by its file, so it cannot be resolved without a
				// file name.
				if (btInfo.ListType == BiblicalTermsListType.CheckList && string.IsNullOrEmpty(btInfo.FileName))
					throw new ArgumentException("File name must be specified for a Check List Biblical Terms");

				return factoryDataCache.Get(btInfo.FullPath, fullPath => new FactoryBiblicalTermsData(btInfo));
			}

			public BiblicalTermsInfo BtInfo => btInfo;
			public bool IsEditable => false;
			/// <summary>
			/// Among factory lists only these three types report domains or categories; every user,
			/// project and export backend reports true.
			/// </summary>
			public bool CanContainDomainsOrCategories =>
				(btInfo.ListType == BiblicalTermsListType.Major || 
				 btInfo.ListType == BiblicalTermsListType.SilNt ||
				 btInfo.ListType == BiblicalTermsListType.IndSilNt);
			public BiblicalTermsList List => btList;
			public WriteScope WriteScope => null;

			public Dictionary<string, List<Term>> LemmaDictionary
			{
				get
				{
					// The dictionary is built on first access while btInfo is locked, so
					// concurrent callers build it once. A factory list is never edited, so it is
					// never rebuilt.
					lock (btInfo)
						if (lemmaDictionary == null)
							lemmaDictionary = BuildLemmaDictionary(List.Terms);

					return lemmaDictionary;
				}
			}

			public Dictionary<string, Term> ReferenceDictionary
			{
				get
				{
					lock (btInfo)
						if (referenceDictionary == null)
							referenceDictionary = BuildReferenceDictionary(List.Terms);

					return referenceDictionary;
				}
			}

			private void Load()
			{
				// A null result means the file could not be read, which is reported as a missing
				// file. The index and the term versifications are then set up before duplicate
				// references are removed.
				btList = Memento.GetXml<BiblicalTermsList>(btInfo.FullPath);
				if (btList == null)
					throw new FileNotFoundException("Factory Biblical Terms list " + btInfo.Display + " not found.", btInfo.FullPath);

				btList.UpdateIndexDictionary();
				btList.UpdateTermVersifications();
				RemoveDuplicateReferences();
			}

			/// <summary>
			/// Only removes references next to each other with the same VerseText, so it depends on
			/// the references being ordered. j does not advance after a removal, so a run collapses
			/// fully: [A, A, A] becomes [A], while [A, B, A] stays unchanged.
			/// </summary>
			private void RemoveDuplicateReferences()
			{
				foreach (Term term in btList.Terms)
				{
					int j = 0;
					while (j < term.References.Count - 1)
					{
						if (term.References[j].VerseText == term.References[j + 1].VerseText)
							term.References.RemoveAt(j + 1);
						else
							j++;
					}
				}
			}
			
			/// <summary>
			/// Does nothing, because a factory list cannot be edited.
			/// </summary>
			public void Save()
			{
			}

			/// <summary>
			/// Every editing method on BiblicalTerms, and the Versification setter, asks for this
			/// lock first, so editing a factory list ends with this exception.
			/// </summary>
			public PersistedFileLock UpdateLock(bool assumeDataModified = true)
			{
				throw new InvalidOperationException("Cannot obtain a lock on data that is part of the Factory Data.");
			}
		}
		
		// Represents the Biblical Terms List in a user's My Paratext Projects directory
		private sealed class UserBiblicalTermsData : PersistedParatextFile, BiblicalTermsData
		{
			private BiblicalTermsList btList;
			private readonly BiblicalTermsInfo btInfo;
			private Dictionary<string, List<Term>> lemmaDictionary;
			private Dictionary<string, Term> referenceDictionary;

			/// <summary>
			/// The base class is given the file name; Reload is called so the list is read when the
			/// instance is created.
			/// </summary>
			private UserBiblicalTermsData(BiblicalTermsInfo btInfo) : base(btInfo.FileName)
			{
				this.btInfo = btInfo;
				Reload();
			}
			
			public static UserBiblicalTermsData Get(BiblicalTermsInfo btInfo)
			{
				// A user list other than My Biblical Terms is identified only by its file name.
				// Instances are cached by file name.
				if (btInfo.ListType == BiblicalTermsListType.OtherUser && string.IsNullOrEmpty(btInfo.FileName))
					throw new ArgumentException("File name must be specified for an Other User Biblical Terms");

				return FromCache(btInfo.FileName, file => new UserBiblicalTermsData(btInfo));
			}

			protected override void ReadFromDisk()
			{
				// A file that cannot be read gives an empty list instead of null, so List is never
				// null after a read.
				btList = ReadXmlFile<BiblicalTermsList>(fileFullPath) ?? new BiblicalTermsList();
				btList.UpdateIndexDictionary();
				btList.UpdateTermVersifications();
				// Clearing both dictionaries forces a rebuild after a reload.
				lemmaDictionary = null;
				referenceDictionary = null;
			}

			protected override void WriteToDisk()
			{
				// The dictionaries are dropped before writing so later lookups see edits made
				// under the update lock.
				lemmaDictionary = null;
				referenceDictionary = null;
				// Writes the list back as XML to the same path it was read from.
				Memento.SetXml<BiblicalTermsList>(btList, fileFullPath);
			}

			public BiblicalTermsInfo BtInfo => btInfo;
			public bool IsEditable => true;
			public bool CanContainDomainsOrCategories => true;
			public BiblicalTermsList List => btList;
			
			public Dictionary<string, List<Term>> LemmaDictionary
			{
				get
				{
					lock (btInfo)
						if (lemmaDictionary == null)
							lemmaDictionary = BuildLemmaDictionary(List.Terms);

					return lemmaDictionary;
				}
			}

			public Dictionary<string, Term> ReferenceDictionary
			{
				get
				{
					lock (btInfo)
						if (referenceDictionary == null)
							referenceDictionary = BuildReferenceDictionary(List.Terms);

					return referenceDictionary;
				}
			}
		}

		// Represents the Biblical Terms List in a Paratext Project
		private sealed class ProjectBiblicalTermsData : PersistedProjectFile, BiblicalTermsData
		{
			private readonly BiblicalTermsInfo btInfo;
			private BiblicalTermsList btList;
			private Dictionary<string, List<Term>> lemmaDictionary;
			private Dictionary<string, Term> referenceDictionary;

			/// <summary>
			/// Uses the ScrText carried by btInfo when there is one and otherwise looks the project
			/// up by name.
			/// </summary>
			private ProjectBiblicalTermsData(BiblicalTermsInfo btInfo) : 
				base(btInfo.ScrText ?? ScrTextCollection.Get(btInfo.ScrTextName), btInfo.FileName)
			{
				this.btInfo = btInfo;
				Reload();
			}
			
			public static ProjectBiblicalTermsData Get(BiblicalTermsInfo btInfo)
			{
				// Either a ScrText or a project name is needed to find the project that holds the
				// list.
				if (btInfo.ScrText == null && string.IsNullOrEmpty(btInfo.ScrTextName))
					throw new ArgumentException("ScrText name must be specified for a Project Biblical Terms");

				if (btInfo.ListType == BiblicalTermsListType.OtherProject && string.IsNullOrEmpty(btInfo.FileName))
					throw new ArgumentException("File name must be specified for an Other Project Biblical Terms");

				// Cached per project and file name, so every request for the same project list
				// shares one instance.
				return FromCache(btInfo.ScrText ?? ScrTextCollection.Get(btInfo.ScrTextName), btInfo.FileName, 
					fName => new ProjectBiblicalTermsData(btInfo));
			}

			protected override void ReadFromDisk()
			{
				// Unlike the user list, the versification is always taken from the project's
				// settings, not from the file, and term versifications are not updated.
				btList = ReadFile<BiblicalTermsList>() ?? new BiblicalTermsList();
				btList.UpdateIndexDictionary();
				btList.Versification = scrText.Settings.Versification;
				lemmaDictionary = null;
				referenceDictionary = null;
			}

			protected override void WriteToDisk()
			{
				lemmaDictionary = null;
				referenceDictionary = null;
				SaveFile(btList);
			}

			public BiblicalTermsInfo BtInfo => btInfo;
			public bool IsEditable => true;
			public bool CanContainDomainsOrCategories => true;
			public BiblicalTermsList List => btList;

			public Dictionary<string, List<Term>> LemmaDictionary
			{
				get
				{
					lock (btInfo)
						if (lemmaDictionary == null)
							lemmaDictionary = BuildLemmaDictionary(List.Terms);

					return lemmaDictionary;
				}
			}

			public Dictionary<string, Term> ReferenceDictionary
			{
				get
				{
					lock (btInfo)
						if (referenceDictionary == null)
							referenceDictionary = BuildReferenceDictionary(List.Terms);

					return referenceDictionary;
				}
			}
		}

		// A throw-away class that allows the rest of the code that standardly edits a Biblical Terms List to edit
		// a temporary List being produced for export to external programs.
		internal sealed class ExportedListTermData : BiblicalTermsData
		{
			/// <summary>
			/// Every part lives only in memory. The lemma and reference dictionaries start empty
			/// and are never rebuilt, so lookups by lemma or reference find nothing in an export
			/// list.
			/// </summary>
			internal ExportedListTermData()
			{
				BtInfo = new BiblicalTermsInfo(BiblicalTermsListType.ExportedList);
				List = new BiblicalTermsList();
				WriteScope = new WriteScope();
				LemmaDictionary = new Dictionary<string, List<Term>>();
				ReferenceDictionary = new Dictionary<string, Term>();
			}

			public BiblicalTermsInfo BtInfo { get; }
			public bool IsEditable => true;
			public bool CanContainDomainsOrCategories => true;
			public BiblicalTermsList List { get; }
			public WriteScope WriteScope { get; }
			public Dictionary<string, List<Term>> LemmaDictionary { get; }
			public Dictionary<string, Term> ReferenceDictionary { get; }
			/// <summary>
			/// Export lists have no file of their own; they are written with Save(filePath) through
			/// SaveExportedList.
			/// </summary>
			public void Save()
			{
				throw new InvalidOperationException("An exported Biblical Terms list must be saved to a file path.");
			}

			/// <summary>
			/// Returns a lock that does nothing, so the same editing methods used for persisted
			/// lists run unchanged on an export list.
			/// </summary>
			public PersistedFileLock UpdateLock(bool assumeDataModified = true)
			{
				return new DoNothingLock();
			}

			private class DoNothingLock : PersistedFileLock
			{
				public void Dispose()
				{
					// Do nothing
				}

				public void MarkDataModified()
				{
					// Do nothing
				}
			}

			internal void Save(string filePath)
			{
				Memento.SetXml<BiblicalTermsList>(List, filePath);
			}
		}
		
		/// <summary>
		/// The backend is shared by every wrapper created for the same list, and equality and
		/// hashing are based on it.
		/// </summary>
		protected readonly BiblicalTermsData btData;

		protected BiblicalTerms(BiblicalTermsData btData)
		{
			if (btData == null)
				throw new ArgumentNullException("btData");

			this.btData = btData;
		}


		public BiblicalTermsInfo Info => btData.BtInfo;
		public IEnumerable<Term> Terms => btData.List.Terms;
		public WriteScope WriteScope => btData.WriteScope;

		/// <summary>
		/// Setting the versification takes the update lock, so it throws for a factory list.
		/// </summary>
		public ScrVers Versification
		{
			get { return btData.List.Versification; }
			set
			{
				using (btData.UpdateLock())
					btData.List.Versification = value;
			}
		}

		public bool ContainsDomainsOrCategories => btData.CanContainDomainsOrCategories;

		public bool IsEditable => btData.IsEditable;

		public bool IsMyBiblicalTerms => (btData.BtInfo.ListType == BiblicalTermsListType.My);

		public bool IsProjectBiblicalTerms => (btData.BtInfo.ListType == BiblicalTermsListType.Project);

		public bool IsCheckListBiblicalTerms => (btData.BtInfo.ListType == BiblicalTermsListType.CheckList);

		/// <summary>
		/// Falls back to the list's display name when the file has no caption.
		/// </summary>
		public string Caption => string.IsNullOrEmpty(btData.List.Caption) ? btData.BtInfo.Display : btData.List.Caption;
		
		/// <summary>
		/// With null settings, the default Major list from BiblicalTerms.xml is used.
		/// </summary>
		public static BiblicalTerms GetBiblicalTerms(ProjectSettingsAccess.ProjectSettings settings)
		{
			return GetBiblicalTerms(GetCurrentSettings(settings));
		}

		public static BiblicalTerms CreateEmptyListForExport()
		{
			return new BiblicalTerms(new ExportedListTermData());
		}
		
		/// <summary>
		/// The type is checked before the cast, so a list that did not come from
		/// CreateEmptyListForExport causes an ArgumentException rather than an invalid cast.
		/// </summary>
		public static void SaveExportedList(BiblicalTerms listToSave, string filePath)
		{
			if (listToSave.btData.BtInfo.ListType != BiblicalTermsListType.ExportedList)
				throw new ArgumentException("List being exported is not the correct type", nameof(listToSave));

			((ExportedListTermData)listToSave.btData).Save(filePath);
		}

		public static BiblicalTerms GetMyBiblicalTerms()
		{
			return GetBiblicalTerms(new BiblicalTermsInfo("MyBiblicalTerms.xml", null));
		}

		public static BiblicalTerms GetProjectBiblicalTerms(ScrText scrText)
		{
			return GetBiblicalTerms(new BiblicalTermsInfo(null, scrText.SettingsScrText, BiblicalTermsListType.Project));
		}

		/// <summary>
		/// User lists exist when their file does, and factory lists are assumed to exist. For a
		/// project list and a non-null scrText, the result is true exactly when btinfo.ScrText is
		/// set, since the last operand covers the first two.
		/// </summary>
		public static bool ListExists(ScrText scrText, BiblicalTermsInfo btinfo = null)
		{
			if (btinfo == null)
				btinfo = scrText.Settings.BiblicalTermsListInfo;

			if (btinfo.ListType.IsUserList())
				return File.Exists(btinfo.FullPath);
			else if (btinfo.ListType.IsProjectList())
				return (btinfo.ScrText == scrText || (btinfo.ScrText?.Guid == scrText.Guid)) || btinfo.ScrText != null;

			return true;
		}

		/// <summary>
		/// Each call creates a new wrapper, but the backend comes from a cache, so wrappers for the
		/// same list are equal under ==. Types not listed here, such as ExportedList, cause an
		/// ArgumentException.
		/// </summary>
		public static BiblicalTerms GetBiblicalTerms(BiblicalTermsInfo btInfo)
		{
			Enum<BiblicalTermsListType> listType = btInfo.ListType;
			if (listType == BiblicalTermsListType.All || listType == BiblicalTermsListType.Major ||
			    listType == BiblicalTermsListType.SilNt || listType == BiblicalTermsListType.IndSilNt ||
			    listType == BiblicalTermsListType.Pt6 || listType == BiblicalTermsListType.CheckList ||
			    listType == BiblicalTermsListType.ImportedList)
				return new BiblicalTerms(FactoryBiblicalTermsData.Get(btInfo));

			if (listType == BiblicalTermsListType.My || listType == BiblicalTermsListType.OtherUser)
				return new BiblicalTerms(UserBiblicalTermsData.Get(btInfo));

			if (listType == BiblicalTermsListType.Project || listType == BiblicalTermsListType.OtherProject)
				return new BiblicalTerms(ProjectBiblicalTermsData.Get(btInfo));

			throw new ArgumentException("Can not get the Biblical Terms for list type: " + listType);
		}
		
		/// <summary>
		/// Filters the Major list to terms whose category ids include "PN".
		/// </summary>
		public static IEnumerable<Term> GetNameTerms()
		{
			return GetBiblicalTerms(new BiblicalTermsInfo("BiblicalTerms.xml", null))
				.Terms.Where(term => term.CategoryIds.Contains("PN"));
		}

		/// <summary>
		/// Get a list of terms that should appear in the Biblical Terms dropdown that is available
		/// for user to chose their annotation type. The default list is returned, as well as any 
		/// user custom lists that are present in the settings directory.
		/// </summary>
		/// <param name="scrText">The current project. If a lemma is in this project we also include that lemma in the list</param>
		/// <param name="currentSettings">The user's saved/default setting</param>
		/// <param name="includeProjectLists">Whether to include the project lists of all the projects or just the currently open project</param>
		/// <returns>A list of all the terms</returns>
		public static IEnumerable<BiblicalTermsInfo> GetAllBtLists(ScrText scrText, BiblicalTermsInfo currentSettings, 
			bool includeProjectLists, bool displayImportedList)
		{
			// Factory lists come first, then the current project's lists, the settings-directory
			// lists, the check lists, other user lists, the lists of the project named in the
			// settings, imported lists, and finally lists from other projects when these are
			// needed.
			List<BiblicalTermsInfo> btInfos = new List<BiblicalTermsInfo>();

			string fileDirectory = BiblicalTermsInfo.factoryFullListPath;

			AddIfPresent(btInfos, fileDirectory, "BiblicalTerms.xml", BiblicalTermsListType.Major);
			AddIfPresent(btInfos, fileDirectory, "AllBiblicalTerms.xml", BiblicalTermsListType.All);
			AddIfPresent(btInfos, fileDirectory, "BiblicalTermsSILNT.xml", BiblicalTermsListType.SilNt);
			AddIfPresent(btInfos, fileDirectory, "BiblicalTermsP6NT.xml", BiblicalTermsListType.Pt6);

			AddProjectTerms(btInfos, scrText);

			AddIfPresent(btInfos, ScrTextCollection.SettingsDirectory, "IndonesianBTList.xml", BiblicalTermsListType.IndSilNt);
			AddIfPresent(btInfos, ScrTextCollection.SettingsDirectory, "MyBiblicalTerms.xml",
				BiblicalTermsListType.My);

			AddIfPresent(btInfos, fileDirectory, "Numbers.xml", BiblicalTermsListType.CheckList);
			AddIfPresent(btInfos, fileDirectory, "InclusiveExclusiveWe.xml", BiblicalTermsListType.CheckList);
			AddIfPresent(btInfos, fileDirectory, "YoungerOlderSibling.xml", BiblicalTermsListType.CheckList);

			// Any settings file whose name ends in "biblicalterms.xml", ignoring case, is offered
			// as another user list, except the exact name "MyBiblicalTerms.xml", which was added
			// above as the My list.
			foreach (var filePath in Directory.GetFiles(ScrTextCollection.SettingsDirectory)
				.Where(path => path.EndsWith("biblicalterms.xml", StringComparison.OrdinalIgnoreCase))) {
				string fileName = Path.GetFileName(filePath);
				if (fileName != "MyBiblicalTerms.xml") {
					AddIfPresent(btInfos, ScrTextCollection.SettingsDirectory, fileName,
						BiblicalTermsListType.OtherUser);
				}
			}

			// Deal with the settings
			BiblicalTermsInfo settings = scrText.Settings.BiblicalTermsListInfo;
			// This step reads the project's own saved setting, not the currentSettings argument,
			// to find a list stored in a different project.
			ScrText settingsScrText = null;
			if (settings.ListType == BiblicalTermsListType.OtherProject ||
			    settings.ListType == BiblicalTermsListType.Project)
			{
				if (settings.ScrText != scrText)
				{
					settingsScrText = settings.ScrText;
					// We're not in the project with the current list. 
					// This can happen if we are editing a check, and the check has used a list from a different project to the current one
					// However there is no btInfo when checking, only the name, so if the current Relevant Text is set to a Project Biblical Terms
					// list then it won't be present in btInfos. 
					// So we need to add the project Bt list's information in here - if it hasn't been added already
					AddProjectTerms(btInfos, settingsScrText);
				}
			}

			// For the users convenience, we will find ImportedList if available
			if (!scrText.IsResourceProject && displayImportedList)
			{
				// Each .xml file directly inside an imported_terms folder, found in the directory
				// returned for the project's full path, is offered as an imported list under its
				// full path.
				string projectImportFolderPath = Path.Combine(Path.GetDirectoryName(scrText.FullPath),
					"imported_terms");
				if (Directory.Exists(projectImportFolderPath))
				{
					foreach (var fileWithPath in Directory.GetFiles(projectImportFolderPath, "*.xml",
						SearchOption.TopDirectoryOnly))
					{
						btInfos.Add(new BiblicalTermsInfo(fileWithPath, scrText, BiblicalTermsListType.ImportedList));
					}
				}
			}

			// There's a chance we need to add the current list if it's the project list, but the project's not open.
			if (!includeProjectLists && btInfos.Any(info => info.Display == currentSettings.Display &&
			                                                info.ScrTextName == currentSettings.ScrTextName))
				return btInfos;

			// Scratch list, cleared for each project, used to test one project at a time for the
			// selected list.
			var projectsTouched = new List<BiblicalTermsInfo>();

			// This could also take a while, so we only do it if we need to add the project Biblical Terms list that's selected but not open
			foreach (ScrText project in ScrTextCollection.ScrTexts(IncludeProjects.Limited))
			{
				// The current project and the settings project were already added, so they are
				// skipped here.
				if (project != scrText && project != settingsScrText)
				{
					if (includeProjectLists)
					{
						AddProjectTerms(btInfos, project);
					}
					else
					{
						// Without includeProjectLists, only the first project entry matching the
						// selected list's display and project name is added, and the search then
						// stops.
						projectsTouched.Clear();
						AddProjectTerms(projectsTouched, project);

						// Go look for the current Biblical Terms List in all the other projects
						var bestMatch =
							projectsTouched.Find(info => info.Display == currentSettings.Display &&
							                             info.ScrTextName == currentSettings.ScrTextName);
						if (bestMatch != null)
						{
							btInfos.Add(bestMatch);
							break;
						}
					}
				}
			}

			return btInfos;
		}

		/// <summary>
		/// The id is normalized before the lookup; a missing term causes an exception that names
		/// both the id and the list caption.
		/// </summary>
		public Term Get(string id)
		{
			id = id.NormalizeIdIfNeeded();
			Term term = btData.List[id];
			if (term == null)
				throw new ArgumentException("Term not found: " + id + " (" + Caption + ")");

			return term;
		}
		
		/// <summary>
		/// Same lookup as Get, but returns null when the term is missing.
		/// </summary>
		public Term GetIfPresent(string id)
		{
			return btData.List[id.NormalizeIdIfNeeded()];
		}

		/// <summary>
		/// A match by reference wins over a match by lemma. foundTerm is only set by the lemma
		/// lookup, so a term found by reference comes back with foundTerm false.
		/// </summary>
		public Term GetTerm(string[] references, string lemma, VerseRef verse, out bool foundTerm,
			bool lemmaIsFromER)
		{
			foundTerm = false;
			Term term = GetTermByReference(references);
			if (term == null)
				term = GetMatchingTerm(lemma, verse, out foundTerm, lemmaIsFromER);

			return term;
		}

		public Term GetTermByReference(string[] references)
		{
			// References are tried in order, and the first that maps to a term wins.
			return references.Select(GetTermByReference).FirstOrDefault(term => term != null);
		}

		public Term GetTermByReference(string reference)
		{
			// The key is the first 14 characters, so a shorter reference makes Substring throw;
			// ParseReferenceList keeps only 14-character entries.
			return btData.ReferenceDictionary.TryGetValue(reference.Substring(0, 14), out Term term) ? term : null;
		}

		/// <summary>
		/// A default verse gives null. foundTerm becomes true as soon as the normalized lemma is in
		/// the dictionary, even if no term for it matches the verse, so null with foundTerm true
		/// means the lemma is known but not at this verse.
		/// </summary>
		public Term GetMatchingTerm(string lemma, VerseRef verse, out bool foundTerm, bool lemmaIsFromER)
		{
			if (verse.IsDefault)
			{
				foundTerm = false;
				return null;
			}

			lemma = StringUtils.NormalizeLemma(lemma, null, lemmaIsFromER);

			foundTerm = false;
			if (!btData.LemmaDictionary.TryGetValue(lemma, out List<Term> terms))
				return null;

			foundTerm = true;
			// The verse is cloned before its versification is changed, so the caller's VerseRef is
			// not altered. AllVerses expands a verse range so that any verse in it can match.
			verse = verse.Clone();
			verse.ChangeVersification(Versification);
			int[] bcvs = verse.AllVerses().Select(v => v.BBBCCCVVV).ToArray();
			// References with token numbers are skipped, and the first term in the lemma's list
			// with a reference in one of the verses is returned.
			return terms.FirstOrDefault(t =>
				t.References.Where(r => !r.HasTokenNumber()).Any(v => bcvs.Any(bcv => bcv == v.VerseRef.BBBCCCVVV)));
		}

		public static string RemoveSenseNumber(string termId)
		{
			Match match = senseNbrPattern.Match(termId);
			return match.Success ? match.Groups[1].Value : termId;
		}

		public static string[] ParseReferenceList(string targetLinks)
		{
			if (string.IsNullOrEmpty(targetLinks))
				return new string[0];

			// Entries of any length other than 14, including the empty entries left by a trailing
			// or doubled ';', are dropped.
			return targetLinks.Split(';').Where(l => !string.IsNullOrEmpty(l) && l.Length == 14).ToArray();
		}

		public static List<string> ParseLemmasFromTermId(string termId, string language = null)
		{
			// The sense number is removed and the lemma is normalized for the given language
			// before it is split on commas. Each piece is trimmed and blank pieces are dropped, so
			// an id "a, b-1" gives "a" and "b".
			var lemmas = StringUtils.NormalizeLemma(RemoveSenseNumber(termId), language)
				.Split(',')
				.Where(termLemma => !string.IsNullOrWhiteSpace(termLemma))
				.Select(lemma => lemma.Trim());
			var ret = lemmas.ToList();

			// For Aramaic or deuterocanonical terms, each lemma that is itself marked also gets a
			// copy with "(AR)" and "(DC)" removed, so both the marked and plain forms can be
			// found.
			if (Term.IsTermAramaic(termId) || Term.IsTermDeuteroCanonical(termId))
			{
				foreach (var lemma in lemmas)
				{
					if (Term.IsTermAramaic(lemma) || Term.IsTermDeuteroCanonical(lemma))
						ret.Add(lemma.Replace("(AR)", "").Replace("(DC)", "").Trim());
				}
			}

			return ret;
		}

		/// <summary>
		/// Only reference texts that start with 14 digits are indexed, under those 14 characters.
		/// When two terms share a key, the longer id wins and equal lengths keep the first: ids
		/// "ab" and "abc-1" on one reference map it to "abc-1".
		/// </summary>
		internal static Dictionary<string, Term> BuildReferenceDictionary(IEnumerable<Term> termList)
		{
			var dict = new Dictionary<string, Term>(termList.Count());

			var reVerseText = new Regex(@"^\d{14}", RegexOptions.Compiled);

			foreach (Term term in termList)
			{
				foreach (string verseText in term.References.Select(v => v.VerseText).Where(t => reVerseText.IsMatch(t)))
				{
					var bcvAndToken = verseText.Substring(0, 14);
					// If there is a reference conflict, favor the term with the longer term id.
					if (!dict.TryGetValue(bcvAndToken, out Term existingTerm) || 
					    existingTerm.Id.Length < term.Id.Length)
					    dict[bcvAndToken] = term;
				}
			}

			return dict;
		}

		/// <summary>
		/// A term is listed under each of its lemmas. A list shared by several terms keeps them in
		/// list order, and GetMatchingTerm returns the first match in that order.
		/// </summary>
		internal static Dictionary<string, List<Term>> BuildLemmaDictionary(IEnumerable<Term> termList)
		{
			var dict = new Dictionary<string, List<Term>>(termList.Count());
			foreach (Term term in termList)
				foreach (string lemma in ParseLemmasFromTermId(term.Id, term.Language))
				{
					if (!dict.TryGetValue(lemma, out List<Term> list))
						dict[lemma] = list = new List<Term>();
					list.Add(term);
				}

			return dict;
		}
		
		/// <summary>
		/// The duplicate check uses the normalized id and runs before the lock is taken, so a
		/// duplicate fails without touching the list.
		/// </summary>
		public void Add(Term term)
		{
			if (GetIfPresent(term.Id) != null)
				throw new ArgumentException("Biblical term already in list " + term.Id);

			using (btData.UpdateLock())
				btData.List.AddTerm(term);
		}
		
		/// <summary>
		/// Terms whose id is already present are skipped without error, and the list is sorted once
		/// after all additions instead of after each one.
		/// </summary>
		public void AddMultiple(IEnumerable<Term> terms, bool forExport = false)
		{
			using (btData.UpdateLock())
			{
				foreach (Term term in terms)
					if (btData.List[term.Id] == null)
						btData.List.AddTermInternal(term, forExport);

				btData.List.SortTerms();
			}
		}

		/// <summary>
		/// Terms missing from this list are added as clones. For terms already present, each source
		/// reference with no equal VerseRef in the destination is cloned, converted to this list's
		/// versification, and added, and the references are then sorted.
		/// </summary>
		public void MergeWith(BiblicalTerms terms)
		{
			using (btData.UpdateLock())
			{
				// The task total is the source term count plus one, and the progress is advanced
				// once for each source term.
				using (var progress = Progress.Mgr.StartTask(0, terms.Terms.Count() + 1,
					       Localizer.Str("BiblicalTerms_1", "Merging Biblical Terms...")))
				{
					foreach (Term termFromMergeSource in terms.Terms)
					{
						Term newTermInDestination = btData.List[termFromMergeSource.Id];
						if (newTermInDestination == null)
						{
							btData.List.AddTermInternal(termFromMergeSource.Clone(true));
						}
						else
						{
							// merge new references into existing one
							foreach (Verse verse in termFromMergeSource.References)
								if (newTermInDestination.References.All(r => r.VerseRef.CompareTo(verse.VerseRef) != 0))
								{
									var v = verse.Clone();
									var verseRef = v.VerseRef;
									verseRef.ChangeVersification(Versification);
									v.VerseRef = verseRef;
									newTermInDestination.References.Add(v);
								}

							newTermInDestination.SortReferences();
						}

						progress.Incr();
					}

					btData.List.SortTerms();
				}
			}
		}

		public void Remove(string id)
		{
			using (btData.UpdateLock())
				btData.List.RemoveTerm(id);
		}
		
		/// <summary>
		/// All removals share a single update lock.
		/// </summary>
		public void RemoveMultiple(IEnumerable<string> ids)
		{
			using (btData.UpdateLock())
			{
				foreach (string id in ids)
					btData.List.RemoveTerm(id);
			}
		}
		
		/// <summary>
		/// Factory lists ignore this call, and export lists throw; they must be saved with
		/// SaveExportedList.
		/// </summary>
		public void Save()
		{
			btData.Save();
		}

		private static BiblicalTermsInfo GetCurrentSettings(ProjectSettingsAccess.ProjectSettings settings)
		{
			return (settings == null) ?
				new BiblicalTermsInfo("BiblicalTerms.xml", null, BiblicalTermsListType.Major) :
				settings.BiblicalTermsListInfo;
		}

		/// <summary>
		/// A null project is skipped. The ProjectBiblicalTerms.xml entry is always added, even when
		/// no such file exists, unlike AddIfPresent. Any other project file ending in
		/// "biblicalterms.xml", ignoring case, is added as another project list.
		/// </summary>
		private static void AddProjectTerms(List<BiblicalTermsInfo> btInfos, ScrText listScrText)
		{
			if (listScrText == null)
				return; // There may not be a project with this name in the project directory, or it may not be loaded.

			btInfos.Add(new BiblicalTermsInfo("ProjectBiblicalTerms.xml", listScrText, BiblicalTermsListType.Project));

			foreach (var fileName in listScrText.FileManager.ProjectFiles("*").Where(fileName =>
				fileName.EndsWith("biblicalterms.xml", StringComparison.OrdinalIgnoreCase)))
			{
				if (fileName != "ProjectBiblicalTerms.xml")
					btInfos.Add(new BiblicalTermsInfo(fileName, listScrText,
						BiblicalTermsListType.OtherProject));
			}
		}

		/// <summary>
		/// Adds the entry only when the file exists in the given directory; the entry records only
		/// the file name.
		/// </summary>
		private static void AddIfPresent(List<BiblicalTermsInfo> btInfos, string directory, string fileName,
			Enum<BiblicalTermsListType> listType)
		{
			if (File.Exists(Path.Combine(directory, fileName)))
				btInfos.Add(new BiblicalTermsInfo(fileName, null, listType));
		}
		
		/// <summary>
		/// Hashing and equality follow the identity of the shared backend, which keeps them
		/// consistent with the == operator.
		/// </summary>
		public override int GetHashCode()
		{
			return btData.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return obj is BiblicalTerms terms && btData == terms.btData;
		}

		public override string ToString()
		{
			return btData.BtInfo?.ToString() + "(" + btData.List.Terms.Count().ToString() + " terms)";
		}

		public static bool operator !=(BiblicalTerms terms1, BiblicalTerms terms2)
		{
			return !(terms1 == terms2);
		}

		/// <summary>
		/// Two nulls are equal and one null is not; otherwise wrappers are equal when they share
		/// the same backend.
		/// </summary>
		public static bool operator ==(BiblicalTerms terms1, BiblicalTerms terms2)
		{
			if (ReferenceEquals(terms1, terms2))
				return true;

			if (ReferenceEquals(terms1, null) || ReferenceEquals(terms2, null))
				return false;
			
			return terms1.btData == terms2.btData;
		}

		/// <summary>
		/// True only for a project-stored list whose project differs from scrText; user, factory
		/// and export lists always give false.
		/// </summary>
		public bool IsDifferentProjectBiblicalTermsThan(ScrText scrText)
		{
			return btData is ProjectBiblicalTermsData && !(((ProjectBiblicalTermsData)btData).ScrText == scrText);
		}
	}
}
