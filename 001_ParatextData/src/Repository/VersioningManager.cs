using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using System;
using Paratext.Data.Users;
using SIL.Extensions;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// Creates and maintains VersionedText objects for ScrTexts
	/// </summary>
	[PublicAPI]
	public static class VersioningManager
	{
		/// <summary>
		/// Keyed by project GUID and guarded by locking this dictionary itself; projects without a
		/// GUID are never cached.
		/// </summary>
		private static readonly Dictionary<HexId, VersionedText> versionedTexts = new Dictionary<HexId, VersionedText>();

		public static void Initialize()
		{
			WriteLockManager.Default.AddChangeListener(
				ChangeListener, false, WriteScope.AllProjects(), WriteLockManager.ListenerScopeTypes.Overlaps);
		}

		private static void ChangeListener([CanBeNull] WriteLock writeLock, WriteScope writeScope)
		{
			// Only whole-project writes can mean a project was deleted, so narrower scopes are
			// ignored.
			if (writeScope.ContainsEntireProject())
			{
				// We've changed a project, check to make sure we haven't deleted a project
				var existringIds = new HashSet<HexId>
					(ScrTextCollection.ScrTexts(IncludeProjects.AllEditable).Where(s => s.Guid != null).Select(s => s.Guid));

				lock (versionedTexts)
				{
					// purge the versioned text info for any project that does not exist anymore
					versionedTexts.RemoveAll(kvp => !existringIds.Contains(kvp.Key));
				}
			}
		}

		public static void Reset()
		{
			lock (versionedTexts)
			{
				versionedTexts.Clear();
			}
		}

		public static bool IsTextVersioned(
			HexId scrTextId, string scrTextName)
		{
			var scrText = ScrTextCollection.FindById(scrTextId, scrTextName, false, false, true);
			return scrText != null && IsTextVersioned(scrText);
		}

		public static bool IsTextVersioned(
			ScrText scrText)
		{
			// Resource projects never count as versioned, even when their folder is a repository.
			return !scrText.IsResourceProject && Hg.Default.IsRepository(scrText.Directory);
		}

		/// <summary>
		/// Remove any cached versioned text (for tests)
		/// </summary>
		public static void RemoveVersionedText([NotNull] ScrText scrText)
		{
			lock (versionedTexts)
			{
				if (scrText.Settings.Guid != null)
				{
					// If this project had no entry, the whole cache is cleared.
					if (!versionedTexts.Remove(scrText.Settings.Guid))
					{
						versionedTexts.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Get or Create a VersionedText via ScrText (For scriptable API, keyed off scrText's ptxId)
		/// </summary>
		public static VersionedText Get([NotNull] ScrText scrText)
		{
			// Setting PTD_CACHE_VERSIONED_TEXT to "DISABLED", or a project with no GUID, gives a
			// new uncached instance on every call.
			if (Environment.GetEnvironmentVariable("PTD_CACHE_VERSIONED_TEXT") == "DISABLED" || scrText.Guid == null)
				return new VersionedText(scrText);
			VersionedText vt;
			lock (versionedTexts)
			{
				if (!versionedTexts.TryGetValue(scrText.Guid, out vt))
				{
					versionedTexts[scrText.Guid] = vt = new VersionedText(scrText);
				}
			}
			return vt;
		}

		/// <summary>
		/// Assign a guid to projects that do not have one, so that projects can still be versioned.
		/// This method is necessary to support repositories of projects that were committed before GUID's were used for PT7 resources.
		/// </summary>
		public static void EnsureHasGuid([NotNull] ScrText scrText)
		{
			if (scrText.Guid == null)
			{
				// A commit is used here to get a GUID assigned; after it, Get can cache the
				// project.
				Get(scrText).Commit(null, true, false);
			}
		}
	}
}
