using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// The kind of a project, as named in its settings' TranslationInfo.
	/// </summary>
	public sealed class ProjectType : EnumType
	{
		private ProjectType() { }
		/// <summary>A translation of its own.</summary>
		public static readonly Enum<ProjectType> Standard = new Enum<ProjectType>("Standard");
		/// <summary>A back translation of a base project.</summary>
		public static readonly Enum<ProjectType> BackTranslation = new Enum<ProjectType>("BackTranslation");
		/// <summary>A translation made from a base project.</summary>
		public static readonly Enum<ProjectType> Daughter = new Enum<ProjectType>("Daughter");
		/// <summary>A transliteration of a base project, typed by hand.</summary>
		public static readonly Enum<ProjectType> TransliterationManual = new Enum<ProjectType>("TransliterationManual");
		/// <summary>A transliteration of a base project made by an encoder.</summary>
		public static readonly Enum<ProjectType> TransliterationWithEncoder = new Enum<ProjectType>("TransliterationWithEncoder");
		/// <summary>A study Bible over a base project.</summary>
		public static readonly Enum<ProjectType> StudyBible = new Enum<ProjectType>("StudyBible");
		/// <summary>The additions of a study Bible to its base project.</summary>
		public static readonly Enum<ProjectType> StudyBibleAdditions = new Enum<ProjectType>("StudyBibleAdditions");
		/// <summary>Notes of consultants on a base project.</summary>
		public static readonly Enum<ProjectType> ConsultantNotes = new Enum<ProjectType>("ConsultantNotes");
		/// <summary>Consultant notes shared across projects.</summary>
		public static readonly Enum<ProjectType> GlobalConsultantNotes = new Enum<ProjectType>("GlobalConsultantNotes");
		/// <summary>Anthropology notes shared across projects.</summary>
		public static readonly Enum<ProjectType> GlobalAnthropologyNotes = new Enum<ProjectType>("GlobalAnthropologyNotes");
		/// <summary>A project of supporting text.</summary>
		public static readonly Enum<ProjectType> Auxiliary = new Enum<ProjectType>("Auxiliary");
	}
}
