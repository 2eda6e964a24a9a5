using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// What a kind of project is.
	/// </summary>
	public static class ProjectTypeExtensions
	{
		/// <summary>
		/// True for kinds whose books are Scripture text (not notes).
		/// </summary>
		public static bool IsScripture(this Enum<ProjectType> type)
		{
			return !type.IsNoteType() && type != ProjectType.StudyBibleAdditions;
		}

		/// <summary>
		/// True for kinds of notes projects.
		/// </summary>
		public static bool IsNoteType(this Enum<ProjectType> type)
		{
			return type == ProjectType.ConsultantNotes || type.IsGlobalNoteType();
		}

		/// <summary>
		/// True for kinds of notes shared across projects.
		/// </summary>
		public static bool IsGlobalNoteType(this Enum<ProjectType> type)
		{
			return type == ProjectType.GlobalConsultantNotes || type == ProjectType.GlobalAnthropologyNotes;
		}

		/// <summary>
		/// True for kinds that are covered by their base project's licence.
		/// </summary>
		public static bool SharesProjectLicenseWithParent(this Enum<ProjectType> type)
		{
			return type == ProjectType.BackTranslation || type == ProjectType.TransliterationManual ||
				type == ProjectType.TransliterationWithEncoder || type == ProjectType.StudyBibleAdditions ||
				type == ProjectType.ConsultantNotes || type == ProjectType.Auxiliary;
		}

		/// <summary>
		/// True for kinds whose text can carry ruby glosses: the Scripture kinds.
		/// </summary>
		public static bool RubyGlossingSupported(this Enum<ProjectType> type)
		{
			return type.IsScripture();
		}
	}
}
