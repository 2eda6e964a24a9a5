using System;
using System.Diagnostics;
using System.IO;
using PtxUtils;

namespace Paratext.Data
{
	/// <summary>
	/// A persisted file outside the projects: by default in the settings folder
	/// (<see cref="ScrTextCollection.SettingsDirectory"/>).
	/// </summary>
	public abstract class PersistedParatextFile : PersistedFile
	{
		/// <summary>The full path of the file.</summary>
		protected readonly string fileFullPath;

		/// <summary>
		/// A file at <paramref name="relFilePath"/> in the settings folder.
		/// </summary>
		protected PersistedParatextFile(string relFilePath)
			: this(Path.Combine(ScrTextCollection.SettingsDirectory, relFilePath), WriteScope.SettingsFile(relFilePath))
		{
		}

		/// <summary>
		/// A file at <paramref name="fileFullPath"/>, locked under <paramref name="writeScope"/>.
		/// </summary>
		protected PersistedParatextFile(string fileFullPath, WriteScope writeScope) : base(writeScope)
		{
			this.fileFullPath = fileFullPath;
		}

		/// <summary>
		/// Gets the shared instance for the file at <paramref name="relFilePath"/>, creating it
		/// with <paramref name="createFunc"/> (given the path) when not cached.
		/// </summary>
		protected static T FromCache<T>(string relFilePath, Func<string, T> createFunc) where T : PersistedParatextFile
		{
			return FromCache("settings/" + relFilePath, () => createFunc(relFilePath));
		}

		/// <summary>
		/// Reads an XML file into a T; null when the file is missing or cannot be read (the
		/// error is traced, naming the project when given).
		/// </summary>
		public static T ReadXmlFile<T>(string fullPath, ScrText scrText = null) where T : class
		{
			if (!File.Exists(fullPath))
				return null;
			try
			{
				return Memento.GetXml<T>(fullPath);
			}
			catch (Exception e)
			{
				Trace.TraceError("Cannot read {0}{1}: {2}", fullPath, scrText == null ? "" : " of " + scrText.Name, e.Message);
				return null;
			}
		}
	}
}
