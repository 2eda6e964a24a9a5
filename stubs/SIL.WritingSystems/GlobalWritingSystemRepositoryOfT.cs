// Stand-in for the SIL.WritingSystems library (not available here): only the members this project calls, written from its callers.
using System;
using System.Collections.Generic;
using System.IO;

namespace SIL.WritingSystems
{
	/// <summary>
	/// The writing systems shared by all programs of the machine's user: one "&lt;id&gt;.ldml"
	/// file per definition in the current-version folder of a base folder.
	/// </summary>
	public class GlobalWritingSystemRepository<T> : IWritingSystemRepository<T> where T : WritingSystemDefinition, new()
	{
		/// <summary>
		/// The LDML layout version; its number names the folder the files are in.
		/// </summary>
		private const int LdmlVersion = 3;

		private readonly string path;
		private readonly LdmlDataMapper mapper = new LdmlDataMapper(null);
		private readonly Dictionary<string, T> definitions = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> removedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Opens the store under the base folder, creating its folder if needed, and reads every
		/// LDML file in it; a file that can't be read throws.
		/// </summary>
		internal GlobalWritingSystemRepository(string basePath)
		{
			path = CurrentVersionPath(basePath);
			Directory.CreateDirectory(path);
			foreach (string file in Directory.GetFiles(path, "*.ldml"))
			{
				var ws = new T();
				mapper.Read(file, ws, null);
				definitions[ws.Id] = ws;
			}
		}

		/// <summary>
		/// The usual base folder: SIL/WritingSystemRepository in the user's local application data.
		/// </summary>
		public static string DefaultBasePath { get; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SIL", "WritingSystemRepository");

		/// <summary>
		/// The folder under the base folder that holds the files of the current LDML version.
		/// </summary>
		public static string CurrentVersionPath(string basePath)
		{
			return Path.Combine(basePath, LdmlVersion.ToString());
		}

		/// <summary>
		/// Finds the definition stored under the id (any case); false when there is none.
		/// </summary>
		public bool TryGet(string id, out T ws)
		{
			ws = null;
			return id != null && definitions.TryGetValue(id, out ws);
		}

		/// <summary>
		/// True when the definition has a well-formed language tag.
		/// </summary>
		public bool CanSet(T ws)
		{
			return ws != null && IetfLanguageTag.TryGetParts(ws.LanguageTag, out _, out _, out _, out _);
		}

		/// <summary>
		/// Stores the definition under its id (its language tag when it has none yet), replacing
		/// any other definition with that id.
		/// </summary>
		public void Set(T ws)
		{
			if (!CanSet(ws))
				throw new ArgumentException("The writing system has no well-formed language tag: " + ws?.LanguageTag);
			if (string.IsNullOrEmpty(ws.Id))
				ws.Id = ws.LanguageTag;
			removedIds.Remove(ws.Id);
			definitions[ws.Id] = ws;
		}

		/// <summary>
		/// Removes the definition with the id, if any; its file goes on the next save.
		/// </summary>
		public void Remove(string id)
		{
			if (id != null && definitions.Remove(id))
				removedIds.Add(id);
		}

		/// <summary>
		/// Writes the changed definitions and deletes the files of removed ones.
		/// </summary>
		public void Save()
		{
			foreach (string id in removedIds)
				File.Delete(FilePath(id));
			removedIds.Clear();
			foreach (T ws in definitions.Values)
			{
				if (!ws.IsChanged)
					continue;
				mapper.Write(FilePath(ws.Id), ws);
				ws.IsChanged = false;
			}
		}

		private string FilePath(string id)
		{
			return Path.Combine(path, id + ".ldml");
		}
	}
}
