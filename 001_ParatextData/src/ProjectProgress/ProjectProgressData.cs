using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Paratext.Data.ProjectComments;
using PtxUtils;
using NetLoc;
using SIL.Scripture;
using SIL.Xml;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// The ProjectProgress.xml file contents.
	/// </summary>
	[XmlRoot("ProgressInfo")]
	public class ProjectProgressData
	{
		// Ignoring the Id and VersionId fields for the purposes of equality comparison.
		public override int GetHashCode()
		{
			// Stage hashes are XORed so the hash agrees with Equals, which compares only stages.
			// Duplicate stages cancel out, so two equal stages give zero.
			int hash = 0;
			foreach (var stage in Stages)
				hash ^= stage.GetHashCode();
			return hash;
		}

		public override bool Equals(object obj)
		{
			ProjectProgressData otherProgressInfo = obj as ProjectProgressData;
			// Stages are compared in order, so the same stages in a different order are not equal.
			if (otherProgressInfo == null || otherProgressInfo.StageCount != StageCount)
				return false;

			for (int i = 0; i < StageCount; i++)
			{
				if (!Stages[i].Equals(otherProgressInfo.Stages[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// We need a way to read older plan backup files, for the 'backup files' popup window.
		/// </summary>
		public static ProjectProgressData ReadBackupFile(string filename)
		{
			// We don't need any extension data when we're just read a series of alternative
			// plans for the user to view.
			ProjectProgressData progressInfo = DeserializeStandardPlan(filename, File.ReadAllText(filename));
			// Deserialization may return null, so the flag is only set on a plan that was read.
			if (progressInfo != null)
				progressInfo.IncludeExtendedData = false;
			return progressInfo;
		}

		public static ProjectProgressData CloneAllData(ProjectProgressData planData)
		{
			try
			{
				// Extended data is switched on for the clone so optional checks are copied. The
				// caller's setting is then restored on both the source and the copy.
				bool includeExtData = planData.IncludeExtendedData;
				planData.IncludeExtendedData = true;
				// Stages read extended data only while this static flag is set. The finally block
				// clears it even if cloning throws.
				Stage.LoadingExtendedData = true;
				// A failed clone falls back to an empty 1.0 plan, so callers never get null.
				var clonedData = Memento.Clone<ProjectProgressData>(planData) ?? new ProjectProgressData(new Version(1, 0));
				planData.IncludeExtendedData = includeExtData;
				clonedData.IncludeExtendedData = includeExtData;
				return clonedData;
			}
			finally
			{
				Stage.LoadingExtendedData = false;
			}
		}

		internal void ClearProgressData()
		{
			// Only progress is cleared here. Stage, task and check definitions are kept.
			foreach (Stage stage in Stages)
			{
				// Clear the book status of this stage
				lock (stage.StageBookStatus)
				{
					stage.StageBookStatus.Clear();
				}

				// Clear the book status of all tasks inside this stage
				foreach (Task task in stage.Tasks)
				{
					task.BookAssignments.Clear();
					task.TaskStatus.Clear();
					task.TaskStatusMap.Clear();
				}

				// Clear the book status of all checks inside this stage
				foreach (Check check in stage.Checks)
				{
					check.BookAssignments.Clear();
					check.PostponedBooks.Clear();
				}
			}
		}

		public ProjectProgressData()
		{
			BasePlanType = ProjectProgress.BasePlanType.None;
			PlanVersion = new Version();
		}

		public ProjectProgressData(Version version) : this()
		{
			PlanVersion = version;
		}

		[XmlIgnore]
		public string PlanId { get; set; }

		[XmlIgnore]
		public Version PlanVersion { get; set; }

		[XmlElement("PlanId")]
		public string PlanIdInternal
		{
			get
			{
				// This is stored as "id_version", for example PlanId "ABC" with version 2.1 gives
				// "ABC_2.1". An empty id writes no element at all.
				return string.IsNullOrEmpty(PlanId)
					? null
					: (PlanId + '_' + PlanVersion?.ToString());
			}
			set
			{
				if (string.IsNullOrEmpty(value))
					return;

				// Only the first two parts are used, so an underscore inside the id itself would
				// split the id.
				string[] parts = value.Split('_');
				PlanId = parts[0];

				if (parts.Length >= 2)
				{
					string versionId = parts[1];
					// The version is normalized so that Version can parse it: "" becomes "1.0" and
					// "3" becomes "3.0". With no underscore, PlanVersion keeps its earlier value.
					if (string.IsNullOrEmpty(versionId))
						versionId = "1.0";
					else if (!versionId.Contains('.'))
						versionId += ".0";
					PlanVersion = new Version(versionId);
				}
			}
		}

		[XmlAttribute("version")]
		public string InternalVersionId
		{
			get
			{
				// Zero or negative values drop the attribute. A missing attribute reads back as 0.
				return VersionId <= 0
						? null
						: VersionId.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			set
			{
				// Int32.Parse throws if the attribute is not an integer.
				VersionId = (value != null ? Int32.Parse(value) : 0);
			}
		}

		[XmlIgnore]
		public int VersionId { get; set; }
		public int StageCount => Stages.Count;
		[XmlArrayItem("Stage")]
		public List<Stage> Stages { get; set; } = new List<Stage>();

		/// <summary>
		/// The type of built-in Plan for which this Custom Plan is based on.
		/// </summary>
		public Enum<BasePlanType> BasePlanType { get; set; }

		/// <summary>
		/// The PlanId of the built-in Plan for which this Custom Plan is based on.
		/// </summary>
		public string BasePlanId { get; set; }

		/// <summary>
		/// Indicates whether this Custom Plan has been manually updated since the date it is was based on.
		/// </summary>
		[DefaultValue(false)]
		public bool BasePlanModified { get; set; }

		/// <summary>
		/// The name of the built-in Plan for which this Custom Plan is based on.
		/// </summary>
		public string BasePlanName { get; set; }

		/// <summary>
		/// Indicates whether one of the tasks in this plan was moved to a different stage.
		/// In this case we need to save the extended file so, when the standard plan is updated, we can update it accordingly.
		/// </summary>
		[XmlIgnore]
		public bool BasePlanTaskMovedStage { get; set; }

		/// <summary>
		/// Sets whether each stage includes its extended data.
		/// </summary>
		[XmlIgnore]
		public bool IncludeExtendedData
		{
			get => includeExtendedData;
			// Setting this pushes the value down to every current stage. Stages added later do not
			// get it.
			set
			{
				includeExtendedData = value;
				foreach (Stage stage in Stages)
					stage.IncludeExtendedData = includeExtendedData;
			}
		}
		private bool includeExtendedData = false;

		public BookSet PlannedBooks { get; set; } = new BookSet();
		public BookSet EasiestBooks { get; set; } = new BookSet();
		public BookSet EasyBooks { get; set; } = new BookSet();
		public BookSet ModerateBooks { get; set; } = new BookSet();
		public BookSet DifficultBooks { get; set; } = new BookSet();

		#region Import and Export Logic

		private static ProjectProgressData Deserialize(string xml)
		{
			return Memento.FromXmlString<ProjectProgressData>(xml);
		}

		/// <summary>
		/// Read a project progress data from an XML string.
		/// </summary>
		public static ProjectProgressData DeserializeStandardPlan(string filePath, string xml)
		{
			try
			{
				// The flag lets stages read their extended data during deserialization. The
				// finally block always resets it.
				Stage.LoadingExtendedData = true;
				var progressInfo = Memento.FromXmlString<ProjectProgressData>(xml);
				ProjectProgressUtils.FixPlanVersion(filePath, progressInfo);
				return progressInfo;
			}
			finally
			{
				Stage.LoadingExtendedData = false;
			}
		}

		#endregion

		#region Copying logic

		public void CheckBackTranslationChecks(ScrText scrText)
		{
			// Only the first back translation of this project that is found is used. If there is
			// none, every back-translation check is removed.
			ScrText btProject = ScrTextCollection.ScrTexts(IncludeProjects.Limited).FirstOrDefault(s => s.Settings.TranslationInfo.IsBackTranslationFor(scrText));
			string otherProjectIdentity = (btProject == null) ? null : btProject.Name + '|' + btProject.Guid;
			bool foundOneBtStatusChecks = false;
			bool foundOneBtChapterVerseChecks = false;
			var foundOneDerivedProjectNoteChecks = new HashSet<string>();
			foreach (Stage srcStage in Stages)
			{
				// The loop runs backwards so RemoveAt does not shift checks that have not been
				// visited yet.
				for (int loop = srcStage.Checks.Count - 1; loop >= 0; loop--)
				{
					var check = srcStage.Checks[loop];
					if (check.Type == TaskType.BackTranslationStatus)
					{
						// Only one status check is kept across the whole plan. Any later
						// duplicates are removed.
						if (foundOneBtStatusChecks || btProject == null)
							srcStage.Checks.RemoveAt(loop);
						else
						{
							check.Details = otherProjectIdentity;
							foundOneBtStatusChecks = true;
						}
					}
					else if (check.Type == TaskType.BackTranslationChapterVerse)
					{
						if (foundOneBtChapterVerseChecks || btProject == null)
							srcStage.Checks.RemoveAt(loop);
						else
						{
							check.Details = otherProjectIdentity;
							foundOneBtChapterVerseChecks = true;
						}
					}
					else if (check.Type == TaskType.DerivedProjectNoteCheck)
					{
						// delete these checks if we've encountered this project previously
						var parts = check.Details.Split('|');
						// Details must be "name|tag". Malformed checks, or checks with a tag
						// already seen, are removed. The name part is rewritten to the
						// back-translation project's name.
						if (parts.Length != 2 || foundOneDerivedProjectNoteChecks.Contains(parts[1]) || btProject == null)
							srcStage.Checks.RemoveAt(loop);
						else 
						{
							check.Details = btProject.Name + "|" + parts[1];
							foundOneDerivedProjectNoteChecks.Add(parts[1]);
						}
					}
				}
			}
		}

		public System.Version GetMinimumRequiredVersion()
		{
			// Check for unrecognized data.
			if (Stages.Any(s => s.Tasks.Any(t => t.IsUnrecognized) || s.Checks.Any(c => c.IsUnrecognized)))
			{
				return ParatextInfo.FutureParatextVersion;
			}
			// Check for display by chapter/verse.
			if (Stages.Any(s => s.Tasks.Any(t => t.Availability == AvailabilityType.WhenStageIsCompleteByChapter)))
			{
				return ParatextInfo.MinParatextVersionSupportingStageByChapter;
			}
			// Check for 'Stage/When' control on first task on stage.
			foreach (var stage in Stages)
			{
				// Only the first task of each stage matters, because it is the one that can depend
				// on the previous stage.
				if (stage.Tasks.Count > 0)
				{
					if (stage.Tasks[0].Availability == AvailabilityType.AfterPreviousTaskForChapter ||
					    stage.Tasks[0].Availability == AvailabilityType.AfterPreviousTaskForBook)
					{
						return ParatextInfo.MinParatextVersionSupportingFirstTaskDependingOnPreviousStage;
					}
				}
			}
			return ParatextInfo.MinSupportedParatextDataVersion;
		}

		public ProjectProgressData Clone()
		{
			// Optional checks are not part of the serialized stage, so each one is cloned
			// separately. This assumes the clone has the same number of stages as the source.
			var data = Memento.Clone<ProjectProgressData>(this) ?? new ProjectProgressData(new Version(1, 0));
			// We now need to clone our Optional checks in the stage object.
			for (int i = 0; i < Stages.Count; i++)
			{
				data.Stages[i].OptionalChecks.AddRange(Stages[i].OptionalChecks.Select(Memento.Clone<Check>));
			}
			// The copy keeps the plan structure without any of the progress.
			data.ClearProgressData();
			return data;
		}

		#endregion
	}

	public sealed class BasePlanType : EnumType
	{
		private BasePlanType() { }

		public static readonly Enum<BasePlanType> None = new Enum<BasePlanType>("None");
		public static readonly Enum<BasePlanType> ProjectPlan = new Enum<BasePlanType>("ProjectPlan");
		public static readonly Enum<BasePlanType> StandardPlan = new Enum<BasePlanType>("StandardPlan");
	}

	public sealed class StandardPlanInfo
	{
		public readonly string PlanFileName;
		public readonly ProjectProgressData ProgressData;
		public StandardPlanInfo(string planFileName, ProjectProgressData progressData)
		{
			PlanFileName = planFileName;
			ProgressData = progressData;
		}

		public string PlanId => ProgressData.PlanId;
		/// <summary>
		/// This shows the file name followed by the plan version in parentheses.
		/// </summary>
		public string PlanName => string.Format(Localizer.Str("ProgressInfo_5", "{0} ({1})"), PlanFileName, ProgressData.PlanVersion);
	}
}
