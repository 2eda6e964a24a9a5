using Paratext.Data.Users;
using SIL.Scripture;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SIL.Reporting;

namespace Paratext.Data.Repository
{
	/// <summary>
	/// Base class for send/receive sources. Members that throw NotImplementedException must be
	/// overridden by any source that is asked for them; the rest have working defaults built on Hg.
	/// </summary>
	public class SharedRepositorySource
	{
		/// <summary>
		/// Gets all repositories available from this source.
		/// </summary>
		virtual public IEnumerable<SharedRepository> GetRepositories()
		{
			throw new NotImplementedException();
		}
		
		/// <summary>
		/// Gets repositories that are from the specified source and in the match project ids
		/// </summary>
		/// <param name="matchScrTextIds"></param>
		/// <returns></returns>
		public virtual List<SharedRepository> GetRepositories(
			List<HexId> matchScrTextIds)
		{
			// default is to get all repositories from the source and remove those
			// that are not applicable
			var sharedRepos = new List<SharedRepository>();
			// A null result from GetRepositories is treated as an empty source rather than an
			// error.
			var repoInfo = GetRepositories();
			if (repoInfo == null)
			{
				return sharedRepos;
			}

			foreach (var repo in repoInfo)
			{
				// Matching is by SendReceiveId only; a repository whose id is not in the list is
				// dropped even if its name matches a local project.
				if (matchScrTextIds.Contains(repo.SendReceiveId))
					sharedRepos.Add(repo);
			}
			return sharedRepos;
		}

		/// <summary>
		/// Each source can assign an Id to repositories in this source.
		/// When combining the repositories from multiple sources these
		/// ids will be used to determine which repositories are duplicates 
		/// and should be combined. The default is the Source Id, but allow
		/// an override for backwards compatibility.
		/// </summary>
		/// <returns>An Id that uniquely identifies a repository and enables combining
		/// repositories from multiple sources</returns>
		virtual public string Id
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// The type of this source.
		/// </summary>
		/// <returns>The type of source, as a Source Id value</returns>
		virtual public SRSourceTypes Type
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Name of this source type to show in PT.
		/// </summary>
		virtual public string Name
		{
			get
			{
				throw new NotImplementedException();
			}
		}

	    /// <summary>
	    /// Overrideable method to indicate if a source type supports Tip IDs so we can optimize
	    /// things. This default implementation returns true.
	    /// </summary>
        virtual public bool SupportsTipIds { get { return true; } }

		/// <summary>
		/// Create a repository for the given ScrText in this source type.
		/// </summary>
		/// <param name="scrText"></param>
		virtual public SharedRepository CreateRepository(ScrText scrText)
		{
		    throw new NotImplementedException();
        }

		/// <summary>
		/// Locks a remote repository so no one else can work in it while the current user is performing a send / receive.
		/// </summary>
		/// <param name="sharedRepo">Repository to lock</param>
		/// <param name="lockedByUser">If the lock call fails, this will be non-null and will hold the user name 
		/// who got to the shared repository first</param>
		/// <returns>true if the repository was successfully locked</returns>
		// virtual because only some sources will need this
		virtual public bool LockRemoteRepository(SharedRepository sharedRepo, out string lockedByUser)
		{
			lockedByUser = null;
			// The default always reports success with no holder, so sources without locking behave
			// as if the lock was taken.
			return true; //default is no-op.
		}

		/// <summary>
		/// Unlocks a remote repository so other users can work on it.
		/// </summary>
		// virtual because only some sources will need this
		virtual public void UnlockRemoteRepository(SharedRepository sharedRepo)
		{
			return; //default is no-op.
		}


		/// <summary>
		/// Download a new project
		/// </summary>
		/// <param name="sharedRepo"></param>
		/// <returns></returns>
		virtual public bool PullNewProject(SharedRepository sharedRepo)
		{
			// The project directory is worked out from both the id and the name, and the Hg pull
			// runs inside the callback so it fills the directory that PullNewProject prepares.
			return VersionedText.PullNewProject(sharedRepo.ScrTextName, srcDir =>
			{
				Hg.Default.Pull(srcDir, GetHgUri(sharedRepo));
			}, ScrTextCollection.GetProjectDirectory(sharedRepo.SendReceiveId, sharedRepo.ScrTextName));
		}

		/// <summary>
		/// Pulls the specified repository into the local repository.
		/// </summary>
		/// <param name="repository">The local repository directory</param>
		/// <param name="sharedRepo"></param>
        /// <returns>A list of received revisions.</returns>
		virtual public string[] Pull(string repository, SharedRepository sharedRepo)
		{
			using (var progress = PtxUtils.Progress.Progress.Mgr.StartTask(0, 3))
			{
				// Get the current tip revision of the local repository so we can tell later
				var lastKnownRevId = "";
				// The local tip must be read before pulling; reading it afterwards would return
				// the newly received tip and report no received revisions.
				var scrText = ScrTextCollection.FindById(
					sharedRepo.SendReceiveId, sharedRepo.ScrTextName,
					false, false, true); // no need to clone, only interested in existing project
				if (scrText != null)
				{
                    // Use Hg.Default.GetLog, since we could in principle activate a clone (if one is specified in a PTX file, but it doesn't exist).  
                    // This doesn't happen in practice with the Team Management website (at least it can't without manually editing files on disk).
                    VersionedText vText = VersioningManager.Get(scrText);
                    // The log is asked for the range tip to tip, so First() is the current tip. A
                    // repository with no revisions would make First() throw.
                    lastKnownRevId = Hg.Default.GetLog(vText.Repository, "tip", "tip").First().Id;
				}
				progress.Incr();
				Hg.Default.Pull(repository, GetHgUri(sharedRepo));
				progress.Incr();
				// With no local project the last known id stays empty, so every revision in the
				// pulled repository counts as received.
				return ReceivedRevisions(repository, lastKnownRevId);
			}
		}

		/// <summary>
		/// Get all the revisions in a repository back to the given tip
		/// </summary>
		/// <param name="repository">Repository to read from</param>
		/// <param name="tipRevIdBeforeSR">Tip revision from last send/receive</param>
		/// <returns>An array of revision IDs</returns>
		protected static string[] ReceivedRevisions(string repository, string tipRevIdBeforeSR)
		{
			string[] result;
			// An empty tip id never matches, so the whole history is wanted and the search starts
			// large; otherwise a small window usually holds the new revisions.
			int maxRevisions = tipRevIdBeforeSR == "" ? 1000000 : 100;
			do
			{
				// Doubling happens before the first read, so the first limit is 200 or 2,000,000.
				maxRevisions *= 2;
				result = Hg.Default.GetLogWithLimit(repository, maxRevisions).
					Select(rev => rev.Id).
					TakeWhile(revId => revId != tipRevIdBeforeSR).
					ToArray();
			}
			while (result.Length == maxRevisions);

			return result;
		}

		/// <summary>
		/// Push the local repository to the specified one.
		/// </summary>
		/// <param name="repository"></param>
		/// <param name="pushRepo"></param>
		virtual public void Push(string repository, SharedRepository pushRepo)
		{
			Hg.Default.Push(repository, GetHgUri(pushRepo));
		}
		/// <summary>
		/// Gets the revisions that will be pushed to this repository
		/// </summary>
		/// <param name="repository">repository we are doing the push from</param>
		/// <param name="sharedProject"></param>
		/// <returns></returns>
		virtual public string[] GetOutgoingRevisions(string repository, SharedProject sharedProject)
		{
			return Hg.Default.GetOutogingRevisions(repository, GetHgUri(sharedProject.Repository));
		}

		/// <summary>
		/// Returns the Uri for the Hg Repository
		/// </summary>
		/// <param name="sharedRepository"></param>
		/// <returns></returns>
		virtual public string GetHgUri(SharedRepository sharedRepository)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Gets a file from the Shared Repository
		/// </summary>
		/// <returns></returns>
		virtual public byte[] GetFile(SharedRepository sharedRepository, string filename)
		{
			throw new System.NotImplementedException();
		}

		/// <summary>
		/// Sends a request to the source to verify that the user has appropriate rights to
		/// send/receive this project. The basic checks (including license check), will already
		/// have been performed by PT - this is an override pointfor SRSources to apply any
		/// additional checks they need.
		/// 
		/// Note: There is no license in this call for file sources to support provisional registration.
		/// </summary>
		/// <param name="scrText"></param>
        /// <param name="allowExpiredOrRevoked">true if expired or revoked license are true</param>
		/// <param name="license"></param>
		/// <returns></returns>
		virtual public bool SendReceiveAllowedForProject(
			ScrText scrText, bool allowExpiredOrRevoked, ProjectLicense license = null)
		{
			return true; //default is to allow all
		}
		/// <summary>
		/// Verifies the integrity of a repository.
		/// </summary>
		/// <param name="sharedRep"></param>
		/// <returns>Error message or null if verification succeeded.</returns>
		virtual public string Verify(SharedRepository sharedRep)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Use the short name of the Source for debugging.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Hides the given repository in this source. Called when an inactive project is disabled.
		/// </summary>
		/// <param name="sharedRepository"></param>
		virtual public void HideRepository(SharedRepository sharedRepository)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Gets if there is space left for a new project to be stored
		/// </summary>
		/// <returns></returns>
		virtual public bool IsSpaceAvailable()
		{
			throw new NotImplementedException();
		}

        /// <summary>
        /// Removes the Current User from the Shared Repository
        /// </summary>
        /// <param name="sharedRepository">The shared repository to remove the current user from</param>
        /// <returns>True if the current user was successfully removed from the provided repository</returns>
        virtual public bool RemoveCurrentUser(SharedRepository sharedRepository)
	    {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Override this to return true if the SharedRepositorySource has a mechanism for user settings
        /// synchronization. The companion methods are BackupUserSettings, GetUserSettings.
        /// </summary>
        public virtual bool SupportsUserSettings
        {
            get { return false; }
        }

        public virtual bool BackupUserSettings(bool forceBackup = false)
        {
            throw new NotImplementedException("User settings not supported by send/receive source");
        }

        public virtual byte[] GetUserSettings()
        {
            throw new NotImplementedException("User settings not supported by send/receive source");
        }

        public virtual string GetFullName(ScrText scrText, HexId scrTextId)
        {
            // A missing project gives an empty string rather than null.
            return scrText?.FullName ?? "";
        }

        public virtual string GetLanguageName(ScrText scrText, HexId scrTextId)
        {
            return scrText?.DisplayLanguageName ?? "";
        }
	}
}
