/*
 * Maps each ProjectFileType value to a display name for users and hands it out through the
 * ToLocalizedString extension method. The static constructor builds the table once, asking the
 * localizer for each name with an English fallback, before the class is first used. Because the
 * names are cached as plain strings, a change of UI language later in the process is not
 * reflected. A type that is absent from the table yields an empty string rather than an exception.
 */
using System;
using System.Collections.Generic;

namespace Paratext.Data.Repository
{
	public static class ProjectFileTypeExtensions
	{
		/// <summary>
		/// Filled once by the static constructor and only read afterwards.
		/// </summary>
		private static readonly Dictionary<ProjectFileType, string> localizedTypes;

		static ProjectFileTypeExtensions()
		{
			// Dictionary.Add throws on a duplicate key. Listing a type twice below would therefore
			// make the static constructor fail, and every later use of the class would throw
			// TypeInitializationException.
			localizedTypes = new Dictionary<ProjectFileType, string>();
			localizedTypes.Add(ProjectFileType.Autocorrect, NetLoc.Localizer.Str("ProjectFileType_Autocorrect", "Autocorrect"));
			localizedTypes.Add(ProjectFileType.Autoreplace, NetLoc.Localizer.Str("ProjectFileType_Autoreplace", "Autoreplace"));
			localizedTypes.Add(ProjectFileType.BookNames, NetLoc.Localizer.Str("ProjectFileType_2", "Book Names"));
			localizedTypes.Add(ProjectFileType.Books, NetLoc.Localizer.Str("ProjectFileType_1", "Books"));
			// This type, StudyBibleAdditions and NotAProjectFile are stored with an empty name
			// instead of a localized one. They render the same as a type that is missing from the
			// table.
			localizedTypes.Add(ProjectFileType.ChorusProjectSettings, "");
			localizedTypes.Add(ProjectFileType.Canons, NetLoc.Localizer.Str("ProjectFileType_3", "Canons"));
			localizedTypes.Add(ProjectFileType.Denials, NetLoc.Localizer.Str("ProjectFileType_4", "Denied Errors"));
			localizedTypes.Add(ProjectFileType.Figures, NetLoc.Localizer.Str("ProjectFileType_5", "Figures"));
			localizedTypes.Add(ProjectFileType.Hyphenation, NetLoc.Localizer.Str("ProjectFileType_6", "Hyphenation"));
			localizedTypes.Add(ProjectFileType.Interlinear, NetLoc.Localizer.Str("ProjectFileType_7", "Interlinear"));
			localizedTypes.Add(ProjectFileType.LanguageSettings, NetLoc.Localizer.Str("ProjectFileType_8", "Language Settings"));
			localizedTypes.Add(ProjectFileType.Lexicon, NetLoc.Localizer.Str("ProjectFileType_9", "Lexicon"));
			localizedTypes.Add(ProjectFileType.ModuleSpecifications, NetLoc.Localizer.Str("ProjectFileType_10", "Module Specifications"));
			localizedTypes.Add(ProjectFileType.NoteLanguages, NetLoc.Localizer.Str("ProjectFileType_11", "Note Languages"));
			localizedTypes.Add(ProjectFileType.Notes, NetLoc.Localizer.Str("ProjectFileType_12", "Notes"));
			localizedTypes.Add(ProjectFileType.NoteTags, NetLoc.Localizer.Str("ProjectFileType_13", "Note Tags"));
			localizedTypes.Add(ProjectFileType.ParatextUpdate, NetLoc.Localizer.Str("ProjectFileType_Update", "Paratext update"));
			localizedTypes.Add(ProjectFileType.Passages, NetLoc.Localizer.Str("ProjectFileType_14", "Passages"));
			localizedTypes.Add(ProjectFileType.PluginData, NetLoc.Localizer.Str("ProjectFileType_15", "Plugin Data"));
			localizedTypes.Add(ProjectFileType.ProjectUpdate, NetLoc.Localizer.Str("ProjectFileType_16", "Updates"));
			localizedTypes.Add(ProjectFileType.Progress, NetLoc.Localizer.Str("ProjectFileType_17", "Progress"));
			localizedTypes.Add(ProjectFileType.PropertiesAndSettings, NetLoc.Localizer.Str("ProjectFileType_18", "Properties and Settings"));
			localizedTypes.Add(ProjectFileType.Renderings, NetLoc.Localizer.Str("ProjectFileType_19", "Renderings"));
			localizedTypes.Add(ProjectFileType.RolesPermissions, NetLoc.Localizer.Str("ProjectFileType_20", "Roles and Permissions"));
			localizedTypes.Add(ProjectFileType.RubyGlosses, NetLoc.Localizer.Str("ProjectFileType_21", "Ruby Glosses"));
			localizedTypes.Add(ProjectFileType.SavedFilters, NetLoc.Localizer.Str("ProjectFileType_22", "Saved Filters"));
			localizedTypes.Add(ProjectFileType.SharedFiles, NetLoc.Localizer.Str("ProjectFileType_23", "Shared Files"));
			localizedTypes.Add(ProjectFileType.Spelling, NetLoc.Localizer.Str("ProjectFileType_24", "Spelling"));
			localizedTypes.Add(ProjectFileType.StatusCheckBoxes, NetLoc.Localizer.Str("ProjectFileType_25", "Status Check Boxes"));
			localizedTypes.Add(ProjectFileType.StudyBibleAdditionBooks, NetLoc.Localizer.Str("ProjectFileType_26", "Study Bible Additions"));
			localizedTypes.Add(ProjectFileType.StudyBibleAdditions, "");
			localizedTypes.Add(ProjectFileType.Stylesheet, NetLoc.Localizer.Str("ProjectFileType_27", "Stylesheet"));
			localizedTypes.Add(ProjectFileType.Terms, NetLoc.Localizer.Str("ProjectFileType_28", "Terms"));
			localizedTypes.Add(ProjectFileType.Versification, NetLoc.Localizer.Str("ProjectFileType_29", "Versification"));
			localizedTypes.Add(ProjectFileType.Unspecified, NetLoc.Localizer.Str("ProjectFileType_30", "Unspecified"));
			localizedTypes.Add(ProjectFileType.NotAProjectFile, "");
			localizedTypes.Add(ProjectFileType.XmlResourceProject, NetLoc.Localizer.Str("ProjectFileType_XmlResource", "XML Resource"));
		}

		#region Extension methods

		/// <summary>
		/// Looks up the cached name. A value that was never added above, such as an enum member
		/// added later, returns an empty string instead of throwing.
		/// </summary>
		public static string ToLocalizedString(this ProjectFileType fileType)
		{
			if (!localizedTypes.TryGetValue(fileType, out var result))
				return "";
			return result;
		}

		#endregion
	}
}
