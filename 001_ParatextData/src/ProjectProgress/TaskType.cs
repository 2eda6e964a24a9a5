using System;
using PtxUtils;
using System.Xml.Serialization;

namespace Paratext.Data.ProjectProgress
{
	/// <summary>
	/// Task type identifiers.
	/// </summary>
	public sealed class TaskType : EnumType
	{
		/// <summary>
		/// The private constructor keeps the type from being instantiated; the values are the
		/// static fields.
		/// </summary>
		private TaskType()
		{
		}

		/// <summary>Basic checks by an adviser or manager.</summary>
		public static readonly Enum<TaskType> BasicCheck = new Enum<TaskType>("BasicCheck");

		/// <summary>Semantic equivalents of ScriptureText containing embedded glossing</summary>
		public static readonly Enum<TaskType> InterlinearGlosses = new Enum<TaskType>("InterlinearGlosses");

		/// <summary>Unidentified words by SC/Administrator.</summary>
		public static readonly Enum<TaskType> SpellCheckUnknown = new Enum<TaskType>("SpellCheckUnknown");

		/// <summary>Incorrect words by SC/Administrator.</summary>
		public static readonly Enum<TaskType> SpellCheckIncorrect = new Enum<TaskType>("SpellCheckIncorrect");

		/// <summary>
		/// Backtranslation entry at Chapter:verse level of detail including (optionally) general
		/// questions.
		/// </summary>
		public static readonly Enum<TaskType> BackTranslationChapterVerse = new Enum<TaskType>("BackTranslationChapterVerse");

		/// <summary>Backtranslation status marked as "Done" by BTer.</summary>
		public static readonly Enum<TaskType> BackTranslationStatus = new Enum<TaskType>("BackTranslationStatus");

		/// <summary>
		/// A pseudo-task type that uses other tasks to get its result from. This task will be assigned to
		/// any user that is assigned to any of the sub tasks that this task actually uses. Generally used
		/// for the SCA Translation Questions task.
		/// </summary>
		public static readonly Enum<TaskType> DerivedStatus = new Enum<TaskType>("DerivedStatus");

		/// <summary>
		/// Notes of a particular category, or positive notes, or actions to take at least once ever.
		/// </summary>
		public static readonly Enum<TaskType> NoteCheck = new Enum<TaskType>("NoteCheck");

		/// <summary>
		/// A pseudo-task type that uses other tasks to get its result from. This task will be assigned to
		/// any user that is assigned to any of the sub tasks that this task actually uses. Generally used
		/// for the SCA Comprehension Questions task.
		/// </summary>
		public static readonly Enum<TaskType> DerivedProjectNoteCheck = new Enum<TaskType>("DerivedProjectNoteCheck");

		/// <summary>Notes assigned to the administrator.</summary>
		public static readonly Enum<TaskType> NotesAssignedToMeCheck = new Enum<TaskType>("NotesAssignedToMeCheck");

		/// <summary>Unidentified words by SC/Administrator.</summary>
		public static readonly Enum<TaskType> SpellingNoteCheck = new Enum<TaskType>("SpellingNoteCheck");

		/// <summary>Notes on rendering patterns.</summary>
		public static readonly Enum<TaskType> RenderingNoteCheck = new Enum<TaskType>("RenderingNoteCheck");

		/// <summary>Users that have undertaken to do work on the Biblical Term renderings.</summary>
		public static readonly Enum<TaskType> BiblicalTermRenderings = new Enum<TaskType>("BiblicalTermRenderings");

		/// <summary>Check content within a particular verse.</summary>
		public static readonly Enum<TaskType> PassageCheck = new Enum<TaskType>("PassageCheck");

		/// <summary>Indicates the book portions that are manually assigned to users.</summary>
		public static readonly Enum<TaskType> ManualByBook = new Enum<TaskType>("Manual");

		/// <summary>Task has chapter assignments, not whole book assignments</summary>
		public static readonly Enum<TaskType> ManualByChapter = new Enum<TaskType>("ManualByChapter");

		/// <summary>Assignment is project (book) chapter and verse</summary>
		public static readonly Enum<TaskType> ManualByProject = new Enum<TaskType>("ManualByProject");
	} 

	/// <summary>
	/// Type of work required of the user for a particular task. 
	/// </summary>
	public sealed class EditingRequiredType : EnumType
	{
		/// <summary>Editing of the Scripture text.</summary>
		public static readonly Enum<EditingRequiredType> ScriptureText;

		/// <summary>Editing of a back translation text.</summary>
		public static readonly Enum<EditingRequiredType> BackTranslationText;

		/// <summary>No editing required.</summary>
		public static readonly Enum<EditingRequiredType> None;

		/// <summary>
		/// The values are created in the static constructor before the default is set, so "None"
		/// already exists when SetDefault names it.
		/// </summary>
		static EditingRequiredType()
		{
			ScriptureText = new Enum<EditingRequiredType>("ScriptureText");
			BackTranslationText = new Enum<EditingRequiredType>("BackTranslationText");
			None = new Enum<EditingRequiredType>("None");
			// Makes None the default value for this enum type.
			Enum<EditingRequiredType>.SetDefault("None");
		}

		private EditingRequiredType()
		{
		}
	}

	/// <summary>
	/// Arbitrary name-value pair to store
	/// </summary>
	public sealed class TaskField
	{
		/// <summary>Initializes a new instance of the <see cref="TaskField"/> class.</summary>
		public TaskField()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="TaskField"/> class.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="breaksCompatibilityWithPreviousVersion">
		/// If <c>true</c>, hide whichever app uses this task type from older versions.
		/// </param>
		/// <param name="value">Value.</param>
		public TaskField(string name, bool breaksCompatibilityWithPreviousVersion, string value)
		{
			// The breaksCompatibility flag makes a task report IsUnrecognized in TaskBase.
			Name = name;
			BreaksCompatibilityWithPreviousVersion = breaksCompatibilityWithPreviousVersion;
			Value = value;
		}

		#region XML attributes ------------------------------------------------

		/// <summary>
		/// The name.
		/// </summary>
		[XmlAttribute]
		public string Name;

		/// <summary>
		/// Gets or sets a value indicating whether breaks compatibility with previous version.
		/// </summary>
		[XmlAttribute("breaksCompatibility")]
		public bool BreaksCompatibilityWithPreviousVersion;

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		[XmlText]
		public string Value;

		#endregion XML attributes ---------------------------------------------

		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
		/// <see cref="object"/>; otherwise, <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			var rhs = obj as TaskField;
			return rhs != null && Name == rhs.Name && Value == rhs.Value
				&& BreaksCompatibilityWithPreviousVersion == rhs.BreaksCompatibilityWithPreviousVersion;
		}

		/// <summary>
		/// Returns a hash code based on the name.
		/// </summary>
		public override int GetHashCode()
		{
			// Hashing on Name alone stays consistent with Equals, because equal fields always
			// share a name. This throws if Name is null.
			return Name.GetHashCode();
		}
	}

	/// <summary>
	/// Extension methods for the <see cref="TaskType"/> enum.
	/// </summary>
	public static class TaskTypeExtensions
	{
		/// <summary>
		/// Tests whether the task is a manual task
		/// </summary>
		/// <returns><c>true</c> if this is a manual task.</returns>
		public static bool IsManual(this Enum<TaskType> taskType)
		{
			// ManualByBook is stored under the string "Manual", not its field name.
			return taskType == TaskType.ManualByBook
				|| taskType == TaskType.ManualByChapter
				|| taskType == TaskType.ManualByProject;
		}

		/// <summary>
		/// Tests whether the task is assigned by chapters.
		/// </summary>
		/// <returns><c>true</c>, if assigned by chapters.</returns>
		public static bool AssignedByChapters(this Enum<TaskType> taskType)
		{
			// Every type except ManualByBook and ManualByProject counts as assigned by chapters,
			// including the types that are not manual.
			return taskType != TaskType.ManualByBook && taskType != TaskType.ManualByProject;
		}

		/// <summary>
		/// Tests whether users can be assigned to a particular task. 
		/// </summary>
		/// <returns>
		/// <c>false</c> for derived tasks such as Questions (derived from their sub tasks) or Spelling (derived from
		/// the Spelling rights in the user list).
		/// </returns>
		public static bool CanBeAssigned(this Enum<TaskType> taskType)
		{
			// Types whose users come from permissions or from task data cannot be assigned by
			// hand.
			return !taskType.UsersAssignedByPermission() && !taskType.UsersAssignedInData();
		}

		/// <summary>
		/// Tests whether users are assigned to a task in task data.
		/// </summary>
		/// <returns><c>true</c> if users are assigned in data.</returns>
		public static bool UsersAssignedInData(this Enum<TaskType> taskType)
		{
			return taskType == TaskType.DerivedProjectNoteCheck
				|| taskType == TaskType.NoteCheck
				|| taskType == TaskType.NotesAssignedToMeCheck;
		}

		/// <summary>
		/// Tests whether users are assigned to the task by permission.
		/// </summary>
		/// <returns><c>true</c>, if by permission.</returns>
		public static bool UsersAssignedByPermission(this Enum<TaskType> taskType)
		{
			return taskType == TaskType.SpellingNoteCheck || taskType == TaskType.RenderingNoteCheck;
		}
	}
}
