/*
 * Gives each project-scoped persisted file a cache key made from its project and relative path, so
 * that FromCache returns one shared instance per project file. The file's data is read and written
 * as XML through the project's FileManager. Update locks are refused for projects that are not
 * writable. Change notifications are passed on to the base class unless the project has left
 * ScrTextCollection, in which case the file unregisters its listener and drops its cache entry.
 */
using System;
using System.IO;
using System.Linq;
using SIL.Scripture;

namespace Paratext.Data
{
	public abstract class PersistedProjectFile : PersistedFile
	{
		protected readonly ScrText scrText;
		protected readonly string relFilePath;

		protected PersistedProjectFile(ScrText scrText, string relFilePath) : base(WriteScope.ProjectFile(scrText, relFilePath))
		{
			this.scrText = scrText;
			this.relFilePath = relFilePath;
		}

		protected static T FromCache<T>(ScrText scrText, string relFilePath, Func<string, T> createFunc)
			where T : PersistedProjectFile
		{
			return FromCache(CreateCacheKey(scrText, relFilePath), () => createFunc(relFilePath));
		}

		public ScrText ScrText => scrText;

		public override PersistedFileLock UpdateLock(bool assumeDataModified = true)
		{
			if (!scrText.FileManager.IsWritable)
				throw new InvalidOperationException("Can not obtain a write lock for a read-only project");
			return base.UpdateLock(assumeDataModified);
		}

		public static void ClearCacheForProject(ScrText scrText)
		{
			// The trailing separator stops a project directory such as "ABC" from also matching
			// "ABCD". ToList takes a copy of the matching entries first, so that removing keys
			// does not change the collection while it is being enumerated.
			string projectDir = (scrText.IsResourceProject ? Path.Combine("Resource", scrText.Guid.ToString()) : scrText.Directory) + Path.DirectorySeparatorChar;
			foreach (var entry in cache.Entries.Where(e => e.Key.StartsWith(projectDir,
				StringComparison.OrdinalIgnoreCase)).ToList())
			{
				cache.RemoveKey(entry.Key);
			}
		}

		protected void SaveFile<T>(T data) where T : class, new()
		{
			scrText.FileManager.SetXml(data, relFilePath);
		}

		protected T ReadFile<T>() where T : class, new()
		{
			return scrText.FileManager.GetXml<T>(relFilePath);
		}

		protected override void ChangeListener(WriteLock changeLock, WriteScope changeScope)
		{
			// Changes made under this file's own write scope are ignored here.
			if (changeLock.Scope == writeScope)
				return;

			// This logic remains because some tests still create and dispose a
			// PersistedProjectFile without ever adding the project to the scrText collection.
			if (scrText.Guid != null && !ScrTextCollection.IsPresent(scrText))
			{
				WriteLockManager.Default.RemoveChangeListener(ChangeListener);
				RemoveFromCache(CreateCacheKey(scrText, relFilePath));
				return;
			}

			base.ChangeListener(changeLock, changeScope);
		}

		private static string CreateCacheKey(ScrText scrText, string relFilePath)
		{
			// This key layout must match the prefix built in ClearCacheForProject, for example
			// "Resource/<guid>/file.xml" for a resource project, or the project's cache entries
			// will not be cleared.
			return Path.Combine(scrText.IsResourceProject ? Path.Combine("Resource", scrText.Guid.ToString()) : scrText.Directory, relFilePath);
		}
	}
}
