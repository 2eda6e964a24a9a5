using PtxUtils;
using SIL.WritingSystems;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Paratext.Data.Languages
{
	/// <summary>
	/// Simple writing system factory to use only when there is no project
	/// </summary>
	public sealed class SimpleWritingSystemFactory : WritingSystemFactoryBase<WritingSystemDefinition>
	{
		/// <summary>
		/// Constructs the defination.
		/// </summary>
		/// <returns>The defination.</returns>
		protected override WritingSystemDefinition ConstructDefinition()
		{
			return new WritingSystemDefinition();
		}

		/// <summary>
		/// Constructs the defination.
		/// </summary>
		/// <returns>The defination.</returns>
		/// <param name="ietfLanguageTag">Ietf language tag.</param>
		protected override WritingSystemDefinition ConstructDefinition(string ietfLanguageTag)
		{
			return new WritingSystemDefinition(ietfLanguageTag);
		}

		/// <summary>
		/// Constructs the defination.
		/// </summary>
		/// <returns>The defination.</returns>
		/// <param name="ws">Ws.</param>
		/// <param name="cloneId">Clone id.</param>
		protected override WritingSystemDefinition ConstructDefinition(WritingSystemDefinition ws, bool cloneId = false)
		{
			return new WritingSystemDefinition(ws, cloneId);
		}
	}

	/// <summary>
	/// Class for getting WritingSystem information
	/// </summary>
	public static class WritingSystemRepository
	{
		private static IWritingSystemRepository<WritingSystemDefinition> writingSystemRepo;

	 	/// <summary>
	 	/// The cache holds at most five definitions, so lookups beyond the five most recent go back
	 	/// to the repository.
	 	/// </summary>
	 	private static readonly WeakMRUCache<string, WritingSystemDefinition> cache = new WeakMRUCache<string, WritingSystemDefinition>(5); // MRU of 5 items

		/// <summary>
		/// Initializes the writing system repository.
		/// </summary>
		public static void Initialize(IWritingSystemRepository<WritingSystemDefinition> repository = null)
		{
			// The cache is cleared first, so a repeat Initialize with a different repository never
			// returns definitions read from the old one.
			cache.Clear();
			// ICU is not initialized on Android; every other platform initializes it before any
			// writing system is loaded.
			if (!PtxUtils.Platform.IsAndroid)
			{
				Icu.Wrapper.Init();
			}

			// SLDR is initialized only once per process; it stays offline while the Internet may
			// not be used.
			if (!Sldr.IsInitialized)
				Sldr.Initialize(InternetAccess.Status == InternetUse.Disabled);
			try
			{
				// A null argument falls back to the global repository, and a failure there goes to
				// the recovery path below.
				writingSystemRepo = repository ?? GlobalWritingSystemRepository.Initialize(null);
			}
			catch (Exception e)
			{
				Trace.TraceError("Error initializing gGlobalWritingSystemRepository: {0}", e);
				// On Liger, we regularly get into the condition where an Apply update operation
				// fails (presumably due to the underlying updater/installer) and something is
				// left in a corrupted state.  One common cause seen to date is a corrupted
				// WS LDML file.  When this happens we need to scan the LDML files, find the
				// problematic one, rename it, and start everything up again.
				if (RenameBadLdmlFiles())
				{
					// Relaunch the app exiting this one...
					Process pr = new Process();
					// Get array of strings that would appear on the command line.
					string[] args = Environment.GetCommandLineArgs();
					// Set the command line as the startup info of the process.
					pr.StartInfo = new ProcessStartInfo(args[0]);
					if (args.Length > 1)
						pr.StartInfo.Arguments = String.Join(" ", args.Skip(1));
					pr.Start();
					// Trace output is flushed before Environment.Exit so the error and the rename
					// warnings reach the log.
					Trace.Flush();
					Environment.Exit(0);
				}
				else
					throw; // unknown problem
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="Paratext.Languages.WritingSystemRepository"/> is initialized.
		/// </summary>
		/// <value><c>true</c> if is initialized; otherwise, <c>false</c>.</value>
		public static bool IsInitialized => writingSystemRepo != null;

		/// <summary>
		/// Tries to get a writing system with the specified ID from the registry.
		/// </summary>
		/// <param name="id">ID to find.</param>
		/// <param name="ws">Receives the returned writing system.</param>
		/// <returns>Whether a writing system with that ID was found.</returns>
		public static bool TryGet(string id, out WritingSystemDefinition ws)
		{
			var success = true;
			// The loader callback sets success as a side effect; on a cache hit it does not run
			// and success stays true.
			ws = cache.Get(id, s => {
				success = writingSystemRepo.TryGet(id, out WritingSystemDefinition result);
				return result; 
			});
			// A missing definition is evicted, so the cache never keeps a null for an ID and the
			// next lookup asks the repository again.
			if (ws == null)
				cache.RemoveKey(id);
			return success;
		}

		/// <summary>
		/// Sets the specified writing system definition in the registry.  The change will be saved.
		/// </summary>
		/// <param name="ws"></param>
		public static void Set(WritingSystemDefinition ws)
		{
			// The whole cache is cleared because a change to one definition may affect lookups by
			// other IDs.
			cache.Clear();
			if (writingSystemRepo.CanSet(ws))
			{
				// Failures while setting are swallowed, so a definition that could not be stored
				// leaves no error for the caller.
				ErrorUtils.IgnoreErrors("Not critical to add this to WS repository", () =>
				{
					writingSystemRepo.Set(ws);
					// this line is neede to determine if the WS has changed and should be saved
					ws.ForceChanged();
				});
			}
		}

		/// <summary>
		/// Removes a writing system from the repository.
		/// </summary>
		public static void Remove(string id)
		{
			cache.RemoveKey(id);
			writingSystemRepo.Remove(id);
		}

		/// <summary>
		/// Returns the <see cref="LanguageId"/> of the specified writing system definition.
		/// </summary>
		/// <param name="wsDef">The writing system definition (cannot be <c>null</c>).</param>
		/// <returns>The Language</returns>
		public static LanguageId GetLanguageId(this WritingSystemDefinition wsDef)
		{
			// Id is preferred and LanguageTag is used only when Id is null or empty.
			return LanguageId.FromEthnologueCode(!String.IsNullOrEmpty(wsDef.Id) ? wsDef.Id : wsDef.LanguageTag);
		}

		/// <summary>
		/// Saves the writing system registry to disk.
		/// </summary>
		public static void Save()
		{
			writingSystemRepo.Save();
		}

		private static bool RenameBadLdmlFiles()
		{
			bool changes = false;
			var mapper = new LdmlDataMapper(new SimpleWritingSystemFactory());
			// Only *.ldml files in the current-version folder of the default base path are
			// checked, even when Initialize was given a different repository.
			foreach (var file in Directory.GetFiles(
				GlobalWritingSystemRepository<WritingSystemDefinition>.
					CurrentVersionPath(GlobalWritingSystemRepository<WritingSystemDefinition>.DefaultBasePath),
				"*.ldml"))
			{
				try
				{
					var ws = new WritingSystemDefinition();
					// A file counts as bad only if reading it throws; files that parse but hold
					// odd data are left in place.
					mapper.Read(file, ws, null);
				}
				catch (Exception)
				{
					var bad = file + ".bad";
					// An older .bad copy is deleted first so the move does not fail because the
					// target exists.
					if (SIL.IO.RobustFile.Exists(bad))
						SIL.IO.RobustFile.Delete(bad);
					SIL.IO.RobustFile.Move(file, bad);
					Trace.TraceWarning("Moved invalid LDML file {0} to {1}", file, bad);
					changes = true;
				}
			}
			return changes;
		}
	}
}
