using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Paratext.Data.Interlinear
{
	/// <summary>
	/// This class handles reading and writing the interlinear setups for a project.
	/// </summary>
	public class InterlinearSetups : PersistedProjectFile
	{
		public const string fileName = "InterlinearSetup.xml";
		private InterlinearSetupList setupList;

		/// <summary>
		/// Constructor
		/// </summary>
		public InterlinearSetups(ScrText scrText) : base(scrText, fileName)
		{
			Reload();
		}

		/// <summary>
		/// Gets all defined interlinear setups
		/// </summary>
		public IEnumerable<InterlinearSetup> DefinedInterlinears => setupList.InterlinearSetups;

		/// <summary>
		/// Adds the specified interlinear setup if an interlinear setup for that language has not been defined yet
		/// </summary>
		public void AddSetup(InterlinearSetup newSetup)
		{
			// Setups are unique by LanguageId; a duplicate is ignored without an error, and the
			// check runs before the lock is taken.
			if (setupList.InterlinearSetups.Any(s => s.LanguageId == newSetup.LanguageId))
			{
				return;
			}
			using (UpdateLock(true))
			{
				setupList.InterlinearSetups.Add(newSetup);
			}
		}

		/// <summary>
		/// Updates the specified interlinear setup to the new values, or adds a new one if no setup for this language exists.
		/// </summary>
		public void UpdateSetup(InterlinearSetup oldSetup, InterlinearSetup newSetup)
		{
			using (UpdateLock(true))
			{
				// Every setup for the old language is removed before the new one is added, so the
				// list always ends with exactly one entry for the new language.
				setupList.InterlinearSetups.RemoveAll(s => s.LanguageId == oldSetup.LanguageId);
				setupList.InterlinearSetups.Add(newSetup);
			}
		}

		/// <summary>
		/// Returns the interlinear setup for the specified language, or null if none is defined.
		/// </summary>
		public InterlinearSetup FindByLanguage(string languageId)
		{
			return setupList.InterlinearSetups.Find(s => s.LanguageId == languageId);
		}

		/// <summary>
		/// Removes the interlinear setup for the specified language from the internal list.
		/// </summary>
		public void RemoveSetup(InterlinearSetup oldSetup)
		{
			using (UpdateLock(true))
			{
				// Removal is by reference, so a setup that is equal but a different object is not
				// removed.
				setupList.InterlinearSetups.Remove(oldSetup);
			}
		}

		/// <summary>
		/// Returns the interlinear setup for the given project that iterlinairizes to the specified model project, or null if none is defined.
		/// </summary>
		public static InterlinearSetup FindByModelProject(ScrText scrText, HexId modelId)
		{
			// Each call builds a new instance, which reloads from disk and may run the settings
			// conversion in ReadFromDisk.
			return new InterlinearSetups(scrText).setupList.InterlinearSetups.Find(s => s.MdlScrTextId == modelId);
		}

		/// <summary>
		/// Returns the interlinear setup for the given project that iterlinearizes to the specified language, or null if none is defined.
		/// </summary>
		public static InterlinearSetup FindByLanguageId(ScrText scrText, string languageId)
		{
			return new InterlinearSetups(scrText).FindByLanguage(languageId);
		}

		/// <summary>
		/// Implementation of the abstract method to read data from disk.
		/// </summary>
		protected override void ReadFromDisk()
		{
			bool changed = false;
			int count = 0;
			// When no file exists yet, setups come from the old per-model settings, but only for
			// users who are not observers.
			if (!scrText.FileManager.Exists(fileName) && scrText.Permissions.HaveRoleNotObserver)
			{
				setupList = CreateDataFromSettings(scrText, new InterlinearSetupList());
				count = setupList.InterlinearSetups.Count;
				if (count > 0)
				{
					changed = true;
				}
			}
			else
			{
				setupList = ReadFile<InterlinearSetupList>() ?? new InterlinearSetupList();
				count = setupList.InterlinearSetups.Count;
				// Old settings are converted only once per user; the user's name is recorded in
				// InterlinearConversionCompletedBy.
				if (scrText.Permissions.HaveRoleNotObserver &&
				    !scrText.Settings.InterlinearConversionCompletedBy.Contains(Users.RegistrationInfo.DefaultUser.Name))
				{
					changed = true;
					// This adds to the list just read; setups whose language is already present
					// are skipped.
					CreateDataFromSettings(scrText, setupList);
				}
			}
			// The user is marked as converted even when the conversion found nothing new, so it
			// does not run again.
			if (changed)
			{
				var list = scrText.Settings.InterlinearConversionCompletedBy;
				list.Add(Users.RegistrationInfo.DefaultUser.Name);
				scrText.Settings.InterlinearConversionCompletedBy = list;
				scrText.Settings.Save(false);
			}

			// For non-observers with a model text present, an empty InterlinearGlosses check gets
			// the model's language ID.
			if (scrText.Permissions.HaveRoleNotObserver &&
			    !string.IsNullOrEmpty(scrText.Settings.InterlinearModelText) &&
			    ScrTextCollection.Find(scrText.Settings.InterlinearModelText) != null)
			{
				ProjectProgress.ProjectProgressInfo info = scrText.Progress;
				ProjectProgress.Check check = null;
				// Only the first InterlinearGlosses check found across the stages is filled in.
				foreach (ProjectProgress.Stage stage in info.Stages)
				{
					check = stage.Checks.Find(c => c.Type == ProjectProgress.TaskType.InterlinearGlosses);
					if (check != null)
						break;
				}
				if (check != null && string.IsNullOrEmpty(check.Details))
				{
					var scrTextModel = ScrTextCollection.Get(scrText.Settings.InterlinearModelText);
					var langId = scrTextModel.Settings.LanguageID.Id;
					using (info.UpdateLock(true))
					{
						check.Details = langId;
					}
					info.Save(null);
				}
			}
			// Disposing an update lock marks the file as changed so it is rewritten; this happens
			// only when the setup count changed while reading.
			if (count != setupList.InterlinearSetups.Count)
			{
				// This is a temporary measure to force rewrite of changes to file. 
				// Should not be needed when we switch completely over to this format.
				UpdateLock(true).Dispose();
			}
		}

		/// <summary>
		/// Write the stored data to disk.
		/// </summary>
		protected override void WriteToDisk()
		{
			SaveFile(setupList);
		}

		internal static InterlinearSetupList CreateDataFromSettings(ScrText scrText, InterlinearSetupList setupList)
		{
			// Each setting name holds an XML-encoded model project name after the prefix, and the
			// other settings use that same encoded name as their suffix.
			var refsettings = scrText.Settings.GetSettingNamesMatchingPrefix("InterlinearRelatedLanguages.");
			foreach (var setting in refsettings)
			{
				var name = setting.Substring("InterlinearRelatedLanguages.".Length);
				var modelName = XmlConvert.DecodeName(name);
				// Models that cannot be found are skipped, as are those whose language already has
				// a setup, so each language is set up only once.
				var modelText = ScrTextCollection.Find(modelName);
				if (modelText != null && !setupList.InterlinearSetups.Any(s => s.LanguageId == modelText.Settings.LanguageID.Id))
				{
					var setup = new InterlinearSetup
					{
						MdlScrTextName = modelName,
						MdlScrTextId = modelText.Guid,
						MdlIsResource = modelText.IsResourceProject,
						LanguageId = modelText.Settings.LanguageID.Id,
						ExportScrTextName = scrText.Settings.GetSetting("InterlinearExportText." + name, ""),
						ExportScrTextId = HexId.FromStr(scrText.Settings.GetSetting("InterlinearExportTextId." + name, "")),
					};
					var exportScrText = ScrTextCollection.FindById(setup.ExportScrTextId, setup.ExportScrTextName, false, false, true);
					if (exportScrText != null)
					{
						// A back translation of this project takes priority; a daughter project
						// derived from it counts as an adaptation; any other project, or no export
						// project at all, means glossing.
						if (exportScrText.Settings.TranslationInfo.IsBackTranslationFor(scrText))
						{
							setup.Type = InterlinearType.BackTranslation;
						}
						else if (exportScrText.Settings.TranslationInfo.Type == ProjectType.Daughter && exportScrText.Settings.TranslationInfo.IsDerivedFrom(scrText))
						{
							setup.Type = InterlinearType.Adaptation;
						}
						else
						{
							setup.Type = InterlinearType.Glossing;
						}
					}
					else
					{
						setup.Type = InterlinearType.Glossing;
					}
					// Any value starting with "T" in any case counts as true, for example "True"
					// or "t".
					setup.RelatedLanguages = scrText.Settings.GetSetting("InterlinearRelatedLanguages." + name, "").StartsWith("T", StringComparison.OrdinalIgnoreCase);
					setup.ExportOnApprove = scrText.Settings.GetSetting("InterlinearExportOnApprove." + name, "").StartsWith("T", StringComparison.OrdinalIgnoreCase);
					setupList.InterlinearSetups.Add(setup);
				}
			}
			return setupList;
		}
	}

	/// <summary>
	/// Serialization class for the interlinear setups of a project.
	/// </summary>
	public class InterlinearSetupList
	{
		/// <summary>
		/// List of the interlinear setups.
		/// </summary>
		[XmlElement("InterlinearSetup")]
		public List<InterlinearSetup> InterlinearSetups;

		/// <summary>
		/// Required for XML serialization
		/// </summary>
		public InterlinearSetupList()
		{
			InterlinearSetups = new List<InterlinearSetup>();
		}
	}

	/// <summary>
	/// Serialization class for the interlinear setup settings.
	/// </summary>
	public class InterlinearSetup
	{
		/// <summary>
		///  The model name used for no model texts
		/// </summary>
		public const string emptyModelTextName = "__EMPTY__";

		/// <summary>
		/// Gets or sets the type of interlinear.
		/// </summary>
		[XmlAttribute("type")]
		public InterlinearType Type;

		/// <summary>
		/// Gets or sets the Language that this interlinear setup is for.
		/// </summary>
		[XmlAttribute("language")]
		public string LanguageId;

		/// <summary>
		/// Gets or sets the name of the language.
		/// </summary>
		public string LanguageName;

		/// <summary>
		/// Gets or sets the name of the font's used by this language.
		/// </summary>
		public string FontName;

		/// <summary>
		/// Gets or sets the size of the font used by this language.
		/// </summary>
		public int FontSize;

		/// <summary>
		/// Gets or sets a value indicating whether [right to left].
		/// </summary>
		public bool RightToLeft;

		/// <summary>
		/// Gets or sets the name of the model text.
		/// </summary>
		public string MdlScrTextName;

		/// <summary>
		/// Gets or sets the model ScrText ID.
		/// </summary>
		public HexId MdlScrTextId;

		/// <summary>
		/// Gets or sets a value indicating whether [is resource].
		/// </summary>
		public bool MdlIsResource;

		/// <summary>
		/// Gets or sets a value indicating whether [related languages].
		/// </summary>
		public bool RelatedLanguages;

		/// <summary>
		/// Gets or sets a value indicating whether [export on approve].
		/// </summary>
		public bool ExportOnApprove;

		/// <summary>
		/// Gets or sets the name of the export ScrText.
		/// </summary>
		public string ExportScrTextName;

		/// <summary>
		/// Gets or sets the export ScrText ID.
		/// </summary>
		public HexId ExportScrTextId;

		/// <summary>
		/// Constructor required for serializing.
		/// </summary>
		public InterlinearSetup()
		{
		}

		/// <summary>
		/// Constructor with type parameter
		/// </summary>
		/// <param name="type">Interlinear Type.</param>
		public InterlinearSetup(InterlinearType type)
		{
			Type = type;
		}

		/// <summary>
		/// Constructor that initializes the setup from the project settings.
		/// </summary>
		/// <param name="type">Interlinear Type.</param>
		/// <param name="prjScrText">Active project ScrText.</param>
		/// <param name="mdlScrText">Model ScrText.</param>
		public InterlinearSetup(InterlinearType type, ScrText prjScrText, ScrText mdlScrText = null) : this(type)
		{
			switch (type)
			{
				case InterlinearType.GlossingWithoutModel:
					break;
				case InterlinearType.Glossing:
					// An explicit model project is preferred; otherwise the name comes from the
					// project's InterlinearModelText setting, and the ID is then null.
					MdlScrTextName = mdlScrText?.Name ?? prjScrText.Settings.InterlinearModelText;
					MdlScrTextId = mdlScrText?.Guid;
					if (!string.IsNullOrEmpty(MdlScrTextName))
					{
						// These settings are read with exact "True" matching, unlike
						// CreateDataFromSettings, which accepts any value starting with "T".
						RelatedLanguages = prjScrText.Settings.GetSetting("InterlinearRelatedLanguages." + XmlConvert.EncodeLocalName(MdlScrTextName), "") == "True";
						ExportScrTextName = prjScrText.Settings.GetSetting("InterlinearExportText." + XmlConvert.EncodeLocalName(MdlScrTextName), "");
						ExportScrTextId = HexId.FromStr(prjScrText.Settings.GetSetting("InterlinearExportTextId." + XmlConvert.EncodeLocalName(MdlScrTextName), ""));
						ExportOnApprove = prjScrText.Settings.GetSetting("InterlinearExportOnApprove." + XmlConvert.EncodeLocalName(MdlScrTextName), "") == "True";
						// The type is worked out again from the export settings: no export ID
						// means glossing, an export name equal to the model name means adaptation,
						// and anything else means back translation.
						if (ExportScrTextId == null)
							Type = InterlinearType.Glossing;
						else if (ExportScrTextName == MdlScrTextName)
							Type = InterlinearType.Adaptation;
						else
							Type = InterlinearType.BackTranslation;
					}
					break;
			}
		}

		/// <summary>
		/// Determines whether this instance is the setup for the model project of the active project is completed (all required properties have values).
		/// CAUTION: Must NOT be called during OnLoad
		/// </summary>
		/// <value><c>true</c> if this instance is setup complete; otherwise, <c>false</c>.</value>
		public bool ModelSetupComplete => Type == InterlinearType.GlossingWithoutModel || 
		                                  (MdlScrTextId != null && !string.IsNullOrEmpty(MdlScrTextId.Id) && ScrTextCollection.IsPresentById(MdlScrTextId));

		/// <summary>
		/// Determines whether the setup for the target project of this interlinear setup to enable export is completed.
		/// CAUTION: Must NOT be called during OnLoad
		/// </summary>
		/// <value><c>false</c> if there is a pending export operation, <c>true</c> otherwise.</value>
		public bool ExportSetupComplete => !ExportOnApprove || ScrTextCollection.FindById(ExportScrTextId, ExportScrTextName, false, false, true) != null;

		/// <summary>
		/// Determines whether the model setup and export setups are both completed.
		/// CAUTION: Must NOT be called during OnLoad
		/// </summary>
		/// <value><c>true</c> if this instance is setup complete; otherwise, <c>false</c>.</value>
		public bool SetupComplete => ModelSetupComplete && ExportSetupComplete;

		/// <summary>
		/// Save the modelText and export values.
		/// 
		/// This is a temporary holdover until Unsupported Projects are separated out from interlinear.
		/// </summary>
		public void SaveSettings()
		{
			var scrText = ScrTextCollection.FindById(HexId.FromStr("place holder - DELETE ME!"), null, false, false, true);
			if (scrText != null)
			{
				scrText.Settings.InterlinearModelText = MdlScrTextName;
				scrText.Settings.InterlinearModelTextId = MdlScrTextId;
				scrText.Settings.SetSetting("InterlinearRelatedLanguages." + XmlConvert.EncodeLocalName(MdlScrTextName), RelatedLanguages ? "True" : "False");
				scrText.Settings.SetSetting("InterlinearExportText." + XmlConvert.EncodeLocalName(MdlScrTextName), ExportScrTextName);
				scrText.Settings.SetSetting("InterlinearExportTextId." + XmlConvert.EncodeLocalName(MdlScrTextName), ExportScrTextId?.ToString());
				scrText.Settings.SetSetting("InterlinearExportOnApprove." + XmlConvert.EncodeLocalName(MdlScrTextName), ExportOnApprove ? "True" : "False");
			}
		}
	}
}
