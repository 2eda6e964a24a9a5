using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Paratext.Data.Languages;
using Paratext.Data.ProjectFileAccess;
using Paratext.Data.ProjectSettingsAccess;
using Paratext.Data.Users;

namespace Paratext.Data
{
	/// <summary>
	/// The projects of one projects folder: each sub-folder that holds a Settings.xml is a
	/// project; the installed resources are in its resources folder. The caller names the folder
	/// once with <see cref="Initialize"/>.
	/// </summary>
	public static class ScrTextCollection
	{
		private static readonly object syncHandle = new object();
		private static Dictionary<string, ScrText> scrTexts;

		/// <summary>
		/// The projects folder; null until <see cref="Initialize"/>.
		/// </summary>
		public static string SettingsDirectory { get; private set; }

		/// <summary>
		/// The folder of installed resources, within the projects folder.
		/// </summary>
		public static string ResourcesDirectory => SettingsDirectory == null ? null : Path.Combine(SettingsDirectory, "_Resources");

		/// <summary>
		/// The folder of installed dictionaries, within the projects folder.
		/// </summary>
		public static string DictionariesDirectory => SettingsDirectory == null ? null : Path.Combine(SettingsDirectory, "_Dictionaries");

		/// <summary>
		/// The provider of the resources' password handed in to <see cref="Initialize"/>.
		/// </summary>
		internal static IZippedResourcePasswordProvider PasswordProvider { get; private set; }

		/// <summary>
		/// Uses <paramref name="projectsFolder"/> as the projects folder, puts the default
		/// stylesheet usfm.sty in it when it has none, and finds its projects and
		/// the resources (.p8z, .xml1z) in <see cref="ResourcesDirectory"/>, opened with
		/// <paramref name="passwordProvider"/>; with no provider no resource is opened.
		/// Throws <see cref="ProjectsFolderMissingException"/> when the folder does not exist.
		/// </summary>
		public static void Initialize(string projectsFolder, IZippedResourcePasswordProvider passwordProvider = null)
		{
			if (!Directory.Exists(projectsFolder))
				throw new ProjectsFolderMissingException();
			lock (syncHandle)
			{
				SettingsDirectory = Path.GetFullPath(projectsFolder);
				// The default stylesheet the library ships is kept in the projects folder too, where notes read it.
				string stylesheet = Path.Combine(SettingsDirectory, "usfm.sty");
				if (!File.Exists(stylesheet))
					File.Copy(Path.Combine(ParatextInfo.BaseFolder, "usfm.sty"), stylesheet);
				PasswordProvider = passwordProvider;
				scrTexts = new Dictionary<string, ScrText>(StringComparer.OrdinalIgnoreCase);
				foreach (string dir in Directory.EnumerateDirectories(SettingsDirectory).OrderBy(d => d, StringComparer.Ordinal))
				{
					if (!File.Exists(Path.Combine(dir, ProjectSettings.fileName)))
						continue;
					var scrText = new XmlProjectScrText(new ProjectName(dir), RegistrationInfo.DefaultUser);
					scrTexts[scrText.Name] = scrText;
				}
				if (passwordProvider == null || !Directory.Exists(ResourcesDirectory))
					return;
				foreach (string zip in Directory.EnumerateFiles(ResourcesDirectory, "*.p8z")
					.Concat(Directory.EnumerateFiles(ResourcesDirectory, "*.xml1z")))
				{
					var name = new ProjectName(zip);
					ScrText resource = name.IsResource ? new ResourceScrText(name, RegistrationInfo.DefaultUser, passwordProvider) :
						new XmlResourceScrText(name, RegistrationInfo.DefaultUser, passwordProvider);
					scrTexts[resource.Name] = resource;
				}
			}
		}

		/// <summary>
		/// The projects of the folder, by kind.
		/// </summary>
		public static IEnumerable<ScrText> ScrTexts(IncludeProjects include)
		{
			List<ScrText> all;
			lock (syncHandle)
				all = scrTexts?.Values.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ToList() ?? new List<ScrText>();
			switch (include)
			{
				case IncludeProjects.Limited:
					return all.Where(s => !s.IsResourceProject && s.Settings.TranslationInfo.Type.IsScripture());
				case IncludeProjects.AllEditable:
					return all.Where(s => !s.IsResourceProject && s.FileManager.IsWritable);
				case IncludeProjects.NoResources:
					return all.Where(s => !s.IsResourceProject);
				default:
					return all;
			}
		}

		/// <summary>
		/// True when this very project object is in the collection.
		/// </summary>
		public static bool IsPresent(ScrText scrText)
		{
			lock (syncHandle)
				return scrTexts != null && scrTexts.TryGetValue(scrText.Name, out ScrText found) && found == scrText;
		}

		/// <summary>
		/// The project of that short name (case ignored), or null.
		/// </summary>
		public static ScrText Find(string name)
		{
			lock (syncHandle)
				return name != null && scrTexts != null && scrTexts.TryGetValue(name, out ScrText found) ? found : null;
		}

		/// <summary>
		/// The project of that id (of that short name when <paramref name="id"/> is null), or
		/// null. This collection holds only the existing projects of its folder: it clones and
		/// creates none, whatever the flags the callers pass.
		/// </summary>
		public static ScrText FindById(HexId id, string name, bool allowClone, bool allowCreate, bool existingOnly)
		{
			if (id == null)
				return Find(name);
			lock (syncHandle)
				return scrTexts?.Values.FirstOrDefault(s => id.Equals(s.Guid));
		}

		/// <summary>
		/// The project of that short name; throws <see cref="ProjectNotFoundException"/> when
		/// there is none.
		/// </summary>
		public static ScrText Get(string name)
		{
			return Find(name) ?? throw new ProjectNotFoundException(name);
		}

		/// <summary>
		/// The language of the first project whose language has the given id; null when none has.
		/// </summary>
		public static ILanguage FindLanguage(string languageId, bool includeResources, bool includeNoteLanguages)
		{
			return ScrTexts(includeResources ? IncludeProjects.AllAccessible : IncludeProjects.NoResources)
				.Select(s => s.Language).FirstOrDefault(l => l.Id == languageId);
		}

		/// <summary>
		/// One project for each language (by display name) of the projects.
		/// </summary>
		public static IEnumerable<ScrText> ScrTextsWithUniqueLanguages(bool includeResources)
		{
			return ScrTexts(includeResources ? IncludeProjects.AllAccessible : IncludeProjects.NoResources)
				.GroupBy(s => s.DisplayLanguageName).Select(g => g.First());
		}

		/// <summary>
		/// The project of that short name; when there is none, throws
		/// <see cref="ProjectNotFoundException"/> if <paramref name="throwIfNotFound"/>, otherwise
		/// gives null (with a trace warning if <paramref name="traceIfNotFound"/>).
		/// </summary>
		public static ScrText Get(string name, bool throwIfNotFound, bool traceIfNotFound)
		{
			ScrText scrText = Find(name);
			if (scrText == null && traceIfNotFound)
				Trace.TraceWarning("Project {0} not found", name);
			if (scrText == null && throwIfNotFound)
				throw new ProjectNotFoundException(name);
			return scrText;
		}

		/// <summary>
		/// True when a project of that id is in the collection.
		/// </summary>
		public static bool IsPresentById(HexId id)
		{
			return FindById(id, null, false, false, true) != null;
		}

		/// <summary>
		/// The folder of the glossing data (corpus caches, gloss corrections), within the projects
		/// folder.
		/// </summary>
		public static string GlossingDirectory => SettingsDirectory == null ? null : Path.Combine(SettingsDirectory, "_Glossing");

		/// <summary>
		/// The folder of the project of that id when there is one, else the folder a new project
		/// of that short name gets in the projects folder.
		/// </summary>
		public static string GetProjectDirectory(HexId id, string name)
		{
			return FindById(id, name, false, false, true)?.Directory ?? Path.Combine(SettingsDirectory, name);
		}

		/// <summary>
		/// Why the project of that short name cannot be used; every project folder the collection
		/// finds is loaded, so this is <see cref="UnsupportedReason.Supported"/>.
		/// </summary>
		public static UnsupportedReason IsUnsupportedProject(string name)
		{
			return UnsupportedReason.Supported;
		}

		/// <summary>
		/// Why the project of that id cannot be used; as <see cref="IsUnsupportedProject"/>.
		/// </summary>
		public static UnsupportedReason IsUnsupportedProjectById(HexId id)
		{
			return UnsupportedReason.Supported;
		}
	}
}
