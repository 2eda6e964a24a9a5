using System;
using System.Collections.Generic;
using Paratext.Data;
using PtxUtils;
using Paratext.Data.Repository;
using System.IO;
using System.Xml.Serialization;

namespace Paratext.Repository
{
	/// <summary>
	/// The SendReceiveMemento holds user-specific information used by the Send/Receive system.
	/// </summary>
	public class SendReceiveMemento
	{
		/// <summary>
		/// Default path to a Paratext Projects directory on most computers with a Paratext install
		/// </summary>
		public const string SharedParatextProjects = "Shared Paratext 8 Projects";

		/// <summary>
		/// Public fields are what XML serialization writes and reads back.
		/// </summary>
		public SRSourceTypes SourceType;

		public string Drive;

		public string Folder;

		/// <summary>
		/// Relative folder path for the Android app's files.
		/// </summary>
		public static readonly string AndroidFallbackFolder = Path.Combine("Android", "data", "org.paratext.ptlite", "files");

		public bool ShowP7Projects = true;

		public SerializableDictionary<string, bool> InternetProjects = new SerializableDictionary<string, bool>();

		public SerializableDictionary<string, bool> DriveProjects = new SerializableDictionary<string, bool>();

		public SerializableDictionary<string, bool> FolderProjects = new SerializableDictionary<string, bool>();

		public SerializableDictionary<string, bool> ChorusHubProjects = new SerializableDictionary<string, bool>();

		public HashSet<string> InactiveProjects = new HashSet<string>();

		public SerializableDictionary<string, DateTime> LastSendReceive = new SerializableDictionary<string, DateTime>();

		/// <summary>
		/// Once true, the one-time clearing of LastTipId is never repeated for this memento.
		/// </summary>
		public bool HasCleanedLastTipIdFixFb32278AndFb32358 = false;

		/// <summary>
		/// Keys come from MakeLastTipIdKey as "source/project/user"; an entry is never stored with
		/// a null or empty value.
		/// </summary>
		public SerializableDictionary<string, string> LastTipId = new SerializableDictionary<string, string>();

		/// <summary>
		/// Holds the same "source/project/user" keys as LastTipId.
		/// </summary>
		public HashSet<string> LocalProjectsNeedingSendReceive = new HashSet<string>();

		#region Fixes

		internal void FixMementoLastTipIdsIfNeeded_Fb32278AndFb32358()
		{
			// Clearing all tip ids makes every project look unsynced, so the next send/receive for
			// each has to resolve conflicts.
			if (!HasCleanedLastTipIdFixFb32278AndFb32358)
			{
				// This may perturb users -- they'll need to resolve conflicts for the projects they send/receive.
				ResetLastTipIdForAllSourcesAllProjectsAllUsers();
				HasCleanedLastTipIdFixFb32278AndFb32358 = true;
			}
		}

		internal void ResetLastTipIdForAllSourcesAllProjectsAllUsers()
		{
			LastTipId.Clear();
		}
		#endregion

		/// <summary>
		/// Make the key for identifying a project/user combo
		/// </summary>
		internal static string MakeLastTipIdKey(SharedRepositorySource source, string projName, string sendReceiveId)
		{
			// Example: source id "A", project "XYZ", user "bob" gives "A/XYZ/bob"; a slash inside
			// a name can make two different combinations give the same key.
			return string.Format("{0}/{1}/{2}", source.Id, projName, sendReceiveId);
		}

		/// <summary>
		/// Update the memento with the new info from SR
		/// </summary>
		/// <param name="repoSource"></param>
		/// <param name="project"></param>
		public void UpdateMementoTipId(SharedRepositorySource repoSource, SharedProject project)
		{
			UpdateLastSendReceiveDate(repoSource, project.ScrTextName);

			// The tip id is recorded or removed for every user with permissions on the project,
			// not just the current one.
			foreach (var user in project.Permissions.Users)
			{
				// A source without tip id support, or a project with no repository, has its stored
				// tip ids removed rather than kept stale.
				if (repoSource.SupportsTipIds &&
					project.Repository != null) // could be null for P7 clones and shares
				{
					UpdateLastTipId(repoSource, project.ScrTextName, user.UserName, project.Repository.TipId);
				}
				else
				{
					RemoveLastTipId(repoSource, project.ScrTextName, user.UserName);
				}
			}
		}

		/// <summary>
		/// Get the tip id of the specified project's history that the current user last sent/received.
		/// </summary>
		/// <param name="source">The source, Drive or Internet</param>
		/// <param name="projName">The full name of the project</param>
		/// <param name="sendReceiveId">PT6: the SendReceiveId; if PT7, this is the same thing as userName</param>
		public string GetLastTipId(SharedRepositorySource source, string projName, string sendReceiveId)
		{
			var key = MakeLastTipIdKey(source, projName, sendReceiveId);
			if (!LastTipId.ContainsKey(key))
				return String.Empty;
			return LastTipId[key];
		}

		/// <summary>
		/// Remove the last tip id of the specified project's history that the current user last sent/received.
		/// </summary>
		/// <param name="source">The source, Drive or Internet</param>
		/// <param name="projName">The full name of the project</param>
		/// <param name="sendReceiveId">PT6: the SendReceiveId; if PT7, this is the same thing as userName</param>
		public void RemoveLastTipId(SharedRepositorySource source, string projName, string sendReceiveId)
		{
			UpdateLastTipId(source, projName, sendReceiveId, "");
		}

		/// <summary>
		/// Update the last send/receive-ed tip id of the specified project's history for the given user.
		/// </summary>
		/// <param name="source">The source, Drive or Internet</param>
		/// <param name="projName">The full name of the project</param>
		/// <param name="userName">PT6: the SendReceiveId; if PT7, this is the same thing as userName</param>
		/// <param name="newTipIdValue">The tip id</param>
		public void UpdateLastTipId(SharedRepositorySource source, string projName, string userName, string newTipIdValue)
		{
			var key = MakeLastTipIdKey(source, projName, userName);
			// An empty or null tip id removes the entry instead of storing it.
			if (string.IsNullOrEmpty(newTipIdValue))
			{
				if (LastTipId.ContainsKey(key))
					LastTipId.Remove(key);
				return;
			}
			LastTipId[key] = newTipIdValue;
		}

		/// <summary>
		/// Determine if the user thinks the given project on this computer is new and
		/// needs to be send/received.
		/// </summary>
		/// <param name="source">The source, Drive or Internet</param>
		/// <param name="projName">The full name of the project</param>
		/// <param name="sendReceiveId">PT6: the SendReceiveId; if PT7, this is the same thing as userName</param>
		/// <returns></returns>
		public bool IsLocalProjectNeedingSendReceive(SharedRepositorySource source, string projName, string sendReceiveId)
		{
			var key = MakeLastTipIdKey(source, projName, sendReceiveId);
			return LocalProjectsNeedingSendReceive.Contains(key);
		}

		/// <summary>
		/// Update the recognition that this computer needs a Send/Receive for the given project.
		/// </summary>
		public void UpdateLocalProjectNeedingSendReceive(SharedRepositorySource source, string projName, string sendReceiveId)
		{
			var key = MakeLastTipIdKey(source, projName, sendReceiveId);
			LocalProjectsNeedingSendReceive.Add(key);
		}

		/// <summary>
		/// Remove the recognition that this computer needs a Send/Receive for the given project.
		/// </summary>
		public void RemoveLocalProjectNeedingSendReceive(SharedRepositorySource source, string projName, string sendReceiveId)
		{
			var key = MakeLastTipIdKey(source, projName, sendReceiveId);
			LocalProjectsNeedingSendReceive.Remove(key);
		}

		internal void ResetLocalProjectsNeedingSendReceive()
		{
			LocalProjectsNeedingSendReceive.Clear();
		}

		/// <summary>
		/// Updates the recorded date of the most recent send/receive of the project from the
		/// current user to the current time. Callers should be responsible for invoking it
		/// only when a send/receive is actually successful.
		/// </summary>
		/// <param name="source">The source, Drive or Internet</param>
		/// <param name="projName">The full name of the project</param>
		public void UpdateLastSendReceiveDate(SharedRepositorySource source, string projName)
		{
			// Local time is stored; the key has no user part, unlike the tip id keys.
			LastSendReceive[source.Id + "/" + projName] = DateTime.Now;
		}

		/// <summary>
		/// Gets the last date on which project was successfully Sent / Received.
		/// </summary>
		/// <param name="source">The source, Drive or Internet</param>
		/// <param name="projName">The full name of the project</param>
		/// <returns>
		/// The date of the most recent change, or DateTime.MinValue if never changed.
		/// </returns>
		public DateTime GetLastSendReceiveDate(SharedRepositorySource source, string projName)
		{
			var key = source.Id + "/" + projName;
			if (!LastSendReceive.ContainsKey(key))
				return DateTime.MinValue;
			return LastSendReceive[key];
		}

		/// <summary>
		/// Whether the project is active, i.e. not recorded as inactive.
		/// </summary>
		public bool IsProjectActive(SharedProject project)
		{
			// The key joins name and SendReceiveId with no separator, so it must match the one
			// used in SaveProjectActiveState.
			return !InactiveProjects.Contains(project.ScrTextName + project.SendReceiveId);
		}

		public void SaveProjectActiveState(SharedProject project)
		{
			if (project.IsActive)
				InactiveProjects.Remove(project.ScrTextName + project.SendReceiveId);
			else if (project.Repository == null || project.Repository.Type != RepositoryType.Paratext7)
			{
				InactiveProjects.Add(project.ScrTextName + project.SendReceiveId);
			}
		}

		public SerializableDictionary<string, bool> GetProjectDictionary(SRSourceTypes sourceType)
		{
			switch (sourceType)
			{
				case SRSourceTypes.Internet:
					return InternetProjects;
				case SRSourceTypes.Drive:
					return DriveProjects;
				case SRSourceTypes.Folder:
					return FolderProjects;
				case SRSourceTypes.ChorusHub:
					return ChorusHubProjects;
				default:
					// Any source type without a project dictionary is rejected.
					throw new ArgumentException();
			}
		}
	}
}
