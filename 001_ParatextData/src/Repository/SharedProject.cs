using System;
using Paratext.Data.Users;

namespace Paratext.Data.Repository
{
	public class SharedProject 
	{
		public string ScrTextName;
		/// <summary>
		/// This is the paratext 7 repository used to store the information about the project permissions, license, etc
		/// </summary>
		public SharedRepository Repository;
		public bool Enabled = true;
		public bool IsActive = true;

		/// <summary>
		/// If there's a local project with this name, and it matches a hexId just imported, we don't want to overwrite
		/// the local version with the remote one.  We'll append a number to the local project name to preserve it.
		/// e.g. "LOcalProj" becomes "LOcalProj 2"
		/// </summary>
		public bool UnrelatedLocalProject;

		/// <summary>
		/// Backup directory to hold copied directory contents of the original existing local project in the situatation
		/// in which there is already a project, but another team is now actually using that name for a different project.
		/// All copied data is placed into this directory and a subdirectory named by the HgId, and the local project
		/// is renamed to "[Project Name] (backup)" where [Project Name] is the original name.
		/// </summary>
		public string UnrelatedLocalProjectBackupDir;

		public override string ToString()
		{
			return ScrTextName + " Active: " + IsActive + " Enabled: " + Enabled;
		}

		public bool IsNew
		{
			get
			{
				// With a local project, support is checked by its Guid so a renamed shared project
				// still uses local data.
				var unsupportedReason = ScrText == null
					? ScrTextCollection.IsUnsupportedProject(ScrTextName) // project doesn't exist or we can't see it, so look to shared project
					: ScrTextCollection.IsUnsupportedProjectById(ScrText.Guid); // project exists and we can see it, so use local data even if shared project has a different name

				// A project counts as new when nothing local exists, or the local one is unrelated
				// and will be kept under another name; in both cases only if supported.
				return (ScrText == null || UnrelatedLocalProject)
					&& unsupportedReason == UnsupportedReason.Supported;
			}
		}

		/// <summary>
		/// This is the latest scrText instance (if any) that relates to this project.
		/// If this instance is part of the current collection it will be the same as ScrTextCollection.GetById(Repository.RepositoryId)
		/// If this instance is being deleted then ScrText will not be part of the collection at all and will be a different instance.
		/// When the ScrText instance changes we are supposed to update this property to keep it current.
		/// If the current instance of the ScrText is deleted or was never downloaded this will be null.
		/// </summary>
		public ScrText ScrText;

		public DateTime LastSendReceiveDate;

		public PermissionManager Permissions;
		public HexId SendReceiveId;
	}
}
