namespace Paratext.Data.Repository
{
	/// <summary>
	/// The kind of a project file, as the file classifier sees it (see
	/// <see cref="ProjectFileTypeExtensions.ToLocalizedString"/> for the name shown to users).
	/// </summary>
	public enum ProjectFileType
	{
		Unspecified,
		NotAProjectFile,
		Books,
		Autocorrect,
		Autoreplace,
		BookNames,
		Canons,
		ChorusProjectSettings,
		Denials,
		Figures,
		Hyphenation,
		Interlinear,
		LanguageSettings,
		Lexicon,
		ModuleSpecifications,
		NoteLanguages,
		Notes,
		NoteTags,
		ParatextUpdate,
		Passages,
		PluginData,
		ProjectUpdate,
		Progress,
		PropertiesAndSettings,
		Renderings,
		RolesPermissions,
		RubyGlosses,
		SavedFilters,
		SharedFiles,
		Spelling,
		StatusCheckBoxes,
		StudyBibleAdditionBooks,
		StudyBibleAdditions,
		Stylesheet,
		Terms,
		Versification,
		XmlResourceProject
	}
}
