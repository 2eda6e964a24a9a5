using System;
using System.IO;

namespace Paratext.Data
{
	/// <summary>
	/// This class keeps track of a project's short name and project path
	/// </summary>
	public class ProjectName
	{
		private const int idLength = 40;

		/// <summary>
		/// Constructor for empty/new instance
		/// </summary>
		public ProjectName()
		{
		}

		/// <summary>
		/// Constructor for file info
		/// </summary>
		public ProjectName(string projectPath)
		{
			// An empty string also throws ArgumentNullException.
			if (string.IsNullOrEmpty(projectPath))
			{
				throw new ArgumentNullException("projectPath");
			}
			// support constructing directly from a short name so we don't need
			// every caller to worry about building the .p8z path
			if (projectPath == Path.GetFileName(projectPath))
			{
				ShortName = projectPath;
				projectPath = Path.Combine(ScrTextCollection.SettingsDirectory,
					ScrTextCollection.ResourcesDirectory,
					ShortName + ".p8z");
				// Search order is resource .p8z, dictionary .p8z, resource .xml1z, then a project
				// folder, and the first that exists wins.
				if (!File.Exists(projectPath))
				{
					projectPath = Path.Combine(ScrTextCollection.SettingsDirectory,
						ScrTextCollection.DictionariesDirectory,
						ShortName + ".p8z");
				}
				if (!File.Exists(projectPath))
				{
					projectPath = Path.Combine(ScrTextCollection.SettingsDirectory,
						ScrTextCollection.ResourcesDirectory,
						ShortName + ".xml1z");
				}
				if (!File.Exists(projectPath))
				{
					// A folder path leaves both IsResource and IsXmlResource false.
					projectPath = Path.Combine(ScrTextCollection.SettingsDirectory, ShortName);
					if (!Directory.Exists(projectPath))
						throw new ArgumentException("projectPath given as short name and it does not match existing project");
				}
			}
			else
			{
				// Strips up to two extensions, so "C:\x\ABC.p8z" and "ABC.y.p8z" both give "ABC".
				ShortName = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(projectPath));
			}

			ProjectPath = projectPath;
			// The comparison is case-sensitive, so ".P8Z" does not count as a resource.
			IsResource = Path.GetExtension(projectPath) == ".p8z";
			IsXmlResource = Path.GetExtension(projectPath) == ".xml1z";
		}

		/// <summary>
		/// Abbreviated, unique project name
		/// </summary>
		public string ShortName { get; set; }

		/// <summary>
		/// Whether the project is a .p8z resource
		/// </summary>
		public bool IsResource { get; private set; }

		public bool IsXmlResource { get; private set; }

		/// <summary>
		/// Path to .p8z or directory name of project--this is the full path, not just the folder name
		/// </summary>
		public string ProjectPath { get; set; }
	}
}
